// Stand-in for libmpv's raw property access on the player: keeps the properties set, no renderer behind them.
using System.Collections.Generic;

namespace libmpv.Player
{
    public sealed class MpvApi
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public void SetPropertyString(string name, string value)
        {
            _properties[name] = value;
        }
    }
}
