using System.Windows.Input;
using belreren.Classes;
using Xunit;

namespace BifElevator.Tests
{
    public class RelayCommandTests
    {
        [Fact]
        public void AnArgumentOfAnotherTypeCannotExecuteInsteadOfThrowing()
        {
            ICommand command = new RelayCommand<string>(_ => { }, s => s == "a");
            Assert.True(command.CanExecute("a"));
            Assert.False(command.CanExecute("b"));
            Assert.False(command.CanExecute(new object()));
            Assert.False(new RelayCommand<int>(_ => { }, i => true).CanExecute((object)null));
        }
    }
}
