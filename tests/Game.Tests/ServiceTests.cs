/*
 * Checks activation and analytics against a LoggingService on this machine that records each
 * request path in Received. The host tests route the game through it with the host's Proxy. The
 * in-process analytics test sets HttpClient.DefaultProxy instead, and its finally block restores
 * that proxy, GameAnalytics.Enabled and the culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Assets.Puzzle.Scripts.Utility.Data;
using Assets.Puzzle.Scripts.Utility.GameAnalytics;
using Puzzle.Scripts.Logic;
using UnityEngine;
using Xunit;
using static Game.Tests.GameWorld;

namespace Game.Tests
{
    /// <summary>
    /// The activation and the gameplay analytics, against the stand-in of the game's web service on this machine.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void TheActivationSendsTheKeyAndShowsTheServicesRefusal()
        {
            using (var service = new LoggingService.LoggingService())
            {
                var host = new HostProcess { Proxy = "http://127.0.0.1:" + service.Port };

                // The second argument starts the Activation scene. The key with a space is
                // submitted first and the valid-looking key second.
                var output = host.Run("wait 1; type Key with space; click Activate; wait 1; type Key ABC-123; click Activate; wait 3", "Activation");

                // Splitting counts the occurrences: only one "activating.." appears, so the key
                // with a space was not sent.
                Assert.Equal(1, output.Split("Status: activating..").Length - 1);
                Assert.Contains("Status: invalid key, please check your key or enter a new key", output);
                Assert.Contains(service.Received, r => r.StartsWith("/logging/game/activation.php?") && r.Contains("k=ABC-123"));
                // A refused key must not be stored.
                Assert.False(File.Exists(Path.Combine(host.DataPath, "system.analytics")));
            }
        }

        [Fact]
        public void AStoredKeyIsRevalidatedOnStartOrAskedForAgainOnAnotherMachine()
        {
            using (var service = new LoggingService.LoggingService())
            {
                var host = new HostProcess { Proxy = "http://127.0.0.1:" + service.Port };
                // Writes the key file as the game stores it: encrypted JSON with a machine
                // identifier and a key.
                void StoreKey(string machine) => File.WriteAllBytes(Path.Combine(host.DataPath, "system.analytics"),
                    Cryption.Encrypt(Encoding.Default.GetBytes("{\"_storedSystemIdentifier\":\"" + machine + "\",\"_storedKey\":\"KEY-1\"}")));

                // A key stored for this machine is sent again on start, and the refusal is shown.
                StoreKey(SystemInfo.deviceUniqueIdentifier);
                Assert.Contains("Status: invalid key", host.Run("wait 3", "Activation"));
                Assert.Contains(service.Received, r => r.Contains("k=KEY-1"));

                // A key stored for another machine is not sent. The player is asked again and the
                // file is deleted.
                StoreKey("another machine");
                Assert.Contains("Status: please re-enter your key", host.Run("wait 3", "Activation"));
                Assert.False(File.Exists(Path.Combine(host.DataPath, "system.analytics")));
            }
        }

        [Fact]
        public void EnabledAnalyticsRecordALevelsEventsAndUploadThemAndTheRatings()
        {
            GameAnalytics.Enabled = true;
            var culture = CultureInfo.CurrentCulture;
            try
            {
                var level = Level("01-1");
                level.ShowHint();
                LinearChain.Instance.Increase(Tile(0));
                Tile(0).IncludedToLinearChain();
                level.ResetActiveOrLastTurn();
                var folder = Path.Combine(Application.persistentDataPath, "analytics");
                // Single requires exactly one records file in the analytics folder.
                var records = File.ReadAllText(Directory.GetFiles(folder, "*.records").Single());
                Assert.Contains(";Start;{\"LevelId\":\"01-1\",\"Moves\":2,\"Score\":18,\"Value\":9}", records);
                Assert.Contains(";HintShowed;", records);
                Assert.Contains(";LinearChainIncreased;{\"Id\":0,\"Color\":\"Red\",\"Number\":2}", records);
                Assert.Contains(";ResetLastMove;", records);

                using (var service = new LoggingService.LoggingService())
                {
                    HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + service.Port);
                    GameAnalytics.CheckForUploads();
                    // A comma decimal separator makes sure the rating values are still sent with
                    // dots, as in "d=0.25".
                    CultureInfo.CurrentCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                    CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator = ",";
                    GameAnalytics.UploadUserRating("01-2", 0.25f, 0.5f, 1f, System.DateTime.Now);
                    // This polls up to 100 times, sleeping and stepping the engine each time,
                    // until two requests have arrived and the folder is empty.
                    for (var i = 0; i < 100 && (service.Received.Count < 2 || Directory.GetFiles(folder).Length > 0); i++)
                    {
                        Thread.Sleep(20);
                        Engine.Step(0.05f);
                    }
                    Assert.Contains(service.Received, r => r.StartsWith("/logging/game/analytics.php?") && r.Contains(";LinearChainIncreased;"));
                    Assert.Contains(service.Received, r => r.StartsWith("/logging/game/rating.php?l=01-2&d=0.25&f=0.5&j=1&"));
                    // Uploaded records are deleted from the folder.
                    Assert.Empty(Directory.GetFiles(folder));
                }
            }
            finally
            {
                GameAnalytics.Enabled = false;
                CultureInfo.CurrentCulture = culture;
                HttpClient.DefaultProxy = new WebProxy();
            }
        }
    }
}
