/*
 * Declares MeshInfo, a ScriptableObject type with no members.
 */
using UnityEngine;

namespace Assets.Puzzle.Scripts.Utility
{
    public class MeshInfo : ScriptableObject
    {

    }
}
