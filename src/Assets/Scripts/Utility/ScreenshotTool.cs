/*
 * Declares ScreenshotTool, a MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using Puzzle.Scripts.Logic;

namespace Assets.Utilities.HelperComponents
{
    public class ScreenshotTool : MonoBehaviour
    {
    }
}
