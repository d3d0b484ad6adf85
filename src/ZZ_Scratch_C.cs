// SCRATCH (group C): temporary declarations of members owned by other groups, so fragments #7/#13/#14 build alone.
// The lead drops this file when merging.
using System.Threading;
using System.Threading.Tasks;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer
    {
        // Owned by group A (#0 DropFiles): loads the EPG for the playlist just loaded.
        private Task CheckEpgSource(CancellationToken token) => Task.CompletedTask;
    }
}
