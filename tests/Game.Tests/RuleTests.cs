/*
 * Loads levels in this process with GameWorld.Level and drives the LinearChain, ScoreManager and
 * ColorizeChain singletons directly, picking tiles through GameWorld.Tile. Tests that build a
 * chain cancel it at the end, so the shared chain starts empty for the next test.
 */
using System.Linq;
using Assets.Puzzle.Scripts.Logic;
using Puzzle.Scripts.Logic;
using Xunit;
using static Game.Tests.GameWorld;

namespace Game.Tests
{
    /// <summary>
    /// The chain's rules, on levels loaded in-process.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void AColourChangeSpendsTheFullChargeAndRaisesTheMultiplierTakingItOutGivesItBack()
        {
            Level("01-1");
            var chain = LinearChain.Instance;

            // Tiles 0 to 2 are accepted without a colour change, so the fraction stays full and
            // the multiplier stays 1.
            foreach (var id in new[] { 0, 1, 2 })
                Assert.True(chain.Increase(Tile(id)));
            Assert.Equal(1f, chain.Fraction.Float);
            Assert.Equal(1, ScoreManager.Instance.Multiplier);

            // Tile 3 changes the colour. The multiplier rises to 2 and the numerator drops to 3,
            // and adding tile 3 a second time is refused.
            chain.Increase(Tile(3));
            Assert.Equal(2, ScoreManager.Instance.Multiplier);
            Assert.Equal(3, chain.Fraction.Numerator);
            Assert.False(chain.Increase(Tile(3)));

            // Removing tile 3 gives back what it took: the numerator is 6 again, the multiplier is
            // 1 and the preview sum is 6.
            chain.RemoveLast();
            Assert.Equal(1, ScoreManager.Instance.Multiplier);
            Assert.Equal(6, chain.Fraction.Numerator);
            Assert.Equal(6, ScoreManager.Instance.PreviewNumberSum);
            chain.CancelCurrentCain();
            Assert.Null(chain.First);
        }

        [Fact]
        public void LeavingALevelRightAfterADelayedWaveWasStartedLeavesNoPendingWaveForTheNextLevel()
        {
            Level("01-1");
            // The true argument starts a delayed wave. Loading the next level at once must drop it
            // from OutcomeChanchingEvents.Active.
            PulseWaveManager.Instance.StartNewWaveBy(Tile(0), true);
            Level("01-2");
            Assert.Empty(OutcomeChanchingEvents.Active);
        }

        [Fact]
        public void AUniversalTileTakesThePreviousColourAndGivesItBack()
        {
            Level("1A0-0");
            var chain = LinearChain.Instance;

            chain.Increase(Tile(0));
            // The universal tile 1 takes Red from tile 0 while it is in the chain.
            chain.Increase(Tile(1));
            Assert.Equal(PuzzleTileColor.Red, Tile(1).TileColor);
            chain.Increase(Tile(2));
            Assert.Equal(1, ScoreManager.Instance.Multiplier);

            // Two removals take tile 1 out of the chain, and it must turn Universal again.
            chain.RemoveLast();
            chain.RemoveLast();
            Assert.Equal(PuzzleTileColor.Universal, Tile(1).TileColor);

            chain.Increase(Tile(1));
            // Cancelling the whole chain must give back the colour too, just as RemoveLast does.
            chain.CancelCurrentCain();
            Assert.Equal(PuzzleTileColor.Universal, Tile(1).TileColor);
        }

        [Fact]
        public void UndefinedTilesAreColouredByDistanceFromTheChainThroughNeighboursAndTransitions()
        {
            Level("1B0-0");
            var chain = LinearChain.Instance;

            chain.Increase(Tile(0));
            // A single tile gives no colouring chains; they appear only once the second tile is
            // added.
            Assert.Empty(ColorizeChain.Instance.Chains());
            chain.Increase(Tile(1));

            var steps = ColorizeChain.Instance.Chains()[1];
            // Step 0 holds tiles 2 and 4 and step 1 holds tile 3. The ids are sorted because the
            // order within a step is not fixed.
            Assert.Equal(new[] { 2, 4 }, steps[0].Select(t => t.Id).OrderBy(i => i));
            Assert.Equal(new[] { 3 }, steps[1].Select(t => t.Id));

            chain.RemoveLast();
            Assert.Empty(ColorizeChain.Instance.Chains());
            chain.CancelCurrentCain();
        }
    }
}
