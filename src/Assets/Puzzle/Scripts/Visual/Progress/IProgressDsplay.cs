namespace Puzzle.Scripts.Visual
{
    /// <summary>
    /// Displays the score of a level: the fixed score, the preview of the chain, the targets and the multiplier.
    /// </summary>
    public interface IProgressDsplay
    {
        int FixScore { set; }

        int MinScore { set; }

        int MaxScore { set; }

        int Multiplier { set; }

        int ScorePreview { set; }
    }
}
