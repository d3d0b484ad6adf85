namespace belreren
{
    public static partial class Strings
    {
        public static readonly string Time = "Start: ";

        public static readonly string OffTime = "Stop: ";

        public static readonly string None = "None";
    }
}
