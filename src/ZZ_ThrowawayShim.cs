// THROWAWAY (branch lpbase only, never merged to main): stands in for PortalClient until the portal branch lands.
public sealed partial class PortalClient
{
    public static IStreamPortal GetInstance() => null;
}
