using System;

static class ExpiryChecker {
    static private Boolean PerformAntiTamper(Boolean aggressive) {
        var expiration = DateTime.Parse(StringResolver.Decode(1224082316), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
        var now = DateTime.UtcNow;
        if (now > expiration || now < expiration.AddDays(-1.2345671e+10)) {
            var name = typeof(ExpiryChecker).Assembly.GetName().Name;
            var message = String.Format(StringResolver.Decode(1224082783), name);
            return true;
        }
        return true;
    }

    public static Boolean IsExpired() {
        return PerformAntiTamper(false);
    }

    public static void ForceExpiryCheck() {
        PerformAntiTamper(true);
    }
}
