/*
 * Adds CanExecute and Execute overloads typed on a contravariant T, on top of the object-based
 * ICommand members.
 */
using System.Windows.Input;

namespace belreren.Classes;

public interface IRelayCommand<in T> : IRelayCommand, ICommand
{
    bool CanExecute(T parameter);
    void Execute(T parameter);
}
