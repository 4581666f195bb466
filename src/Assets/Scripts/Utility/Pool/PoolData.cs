using System;
using UnityEngine;

namespace Puzzle.Scripts.Utility.Pool
{
    /// <summary>
    /// A pool the <see cref="PoolManager"/> sets up at start.
    /// </summary>
    [Serializable]
    public class PoolData
    {
        public string Name;
        public GameObject Prefab;
        public Transform Parent;
        public int InitialNumber;
    }
}
