// SCRATCH (group A, drop on merge): temporary declarations of members other groups write, as fragment #0 calls them.
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using libmpv.Extensions;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer
    {
        // C (#7): the M3U file loader and the EPG load OpenFile_Click uses.
        private Task LoadRemoteM3U(string source, CancellationToken token) => Task.CompletedTask;
        private Task LoadEpg(CancellationToken token) => Task.CompletedTask;

        // D (#8): CategoryLoadContext's missing half.
        private sealed partial class CategoryLoadContext
        {
            public LocalPlayer Owner;
            public IList Items;
            public double Position;
            public Visibility TargetVisibility;
        }

        // E (#9): OpenStateMachine's fields.
        private partial struct OpenStateMachine
        {
            public int State;
            public AsyncVoidMethodBuilder Builder;
            public LocalPlayer Player;
            public int Flags;
            public string CategoryName;
            public string Host;
            public string Path;
        }
    }
}

namespace libmpv.Extensions
{
    // C's stubs/libmpv/Extensions/StringExtensions.C.cs already has these (same signatures).
    internal static class ScratchStringExtensionsA
    {
        public static string SafeExtension(this string value) => value.IsNullOrEmpty() ? string.Empty : (Path.GetExtension(value) ?? string.Empty);
        public static string SafeFileName(this string value)
        {
            if (value.IsNullOrEmpty()) return string.Empty;
            var index = value.LastIndexOfAny(new[] { '/', '\\' });
            return index == -1 ? value : value.Substring(index + 1);
        }
        public static string FastToUpper(this string value) => value?.ToUpperInvariant();
    }
}
