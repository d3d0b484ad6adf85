// Stand-in for libmpv's observable collection: ObservableCollection<T> with the bulk changes this program calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace libmpv.Collections
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public void Add(T item, CancellationToken ct)
        {
            if (!ct.IsCancellationRequested) Add(item);
        }

        /// <summary>Replaces the whole content by <paramref name="item"/>.</summary>
        public void Replace(T item, CancellationToken ct) => ReplaceRange(new[] { item }, ct);

        /// <summary>Replaces the whole content by <paramref name="items"/>, raising one reset.</summary>
        public void ReplaceRange(IEnumerable<T> items, CancellationToken ct = default)
        {
            if (ct.IsCancellationRequested) return;
            CheckReentrancy();
            Items.Clear();
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (ct.IsCancellationRequested) break;
                    Items.Add(item);
                }
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
