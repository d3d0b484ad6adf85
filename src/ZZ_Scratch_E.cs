// SCRATCH (group E): temporary declarations of members other groups/helpers own, so fragments #9-#12 build alone. Drop on merge.
using System.Windows;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer
    {
        private sealed partial class CategoryLoadContext
        {
            public LocalPlayer Owner;

            public double Position;

            public Visibility TargetVisibility;
        }
    }
}

namespace belreren.Pages.Other
{
    public partial class LibraryPage
    {
        public static void RefreshCurrentPage()
        {
        }
    }
}
