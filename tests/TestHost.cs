using System.Globalization;
using Example;
using Xunit;

// The mod registers its protos, loads its translations and patches the inspector once per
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
