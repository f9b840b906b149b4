using System.Globalization;
using Example;
using Xunit;

// The mod loads its translations once per process and patches the inspector for the whole
// process, so the tests share one host and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BattleShipFuelMod.Tests
{
    public static class TestHost
    {
        /// <summary>Started under German, so translations/de.json beside the mod is loaded.</summary>
        public static readonly Host Shared = Start();

        private static Host Start()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                return new Host();
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
