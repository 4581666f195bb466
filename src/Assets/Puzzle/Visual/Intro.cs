/*
 * Raises Done when Finished is called; an empty default handler keeps Done from being null.
 */
using System;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Visual
{
    public class Intro : MonoBehaviour
    {
        public event Action Done = () => { };

        void Finished()
        {
            Done();
        }
    }
}
