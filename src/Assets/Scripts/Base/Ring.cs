/*
 * Holds serialized ring settings and exposes them read-only: radius, width, segment count, a
 * visibility curve and a color. The required MeshFilter and MeshRenderer are added alongside it,
 * but no mesh is built in this code.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Puzzle.Scripts.Visual.Base
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class Ring : MonoBehaviour
	{
		[SerializeField] [Range(0.001f, 200.0f)] private float _radius = 0.001f;
		[SerializeField] [Range(0.001f, 100.0f)] private float _witdh = 0.001f;
		[SerializeField] [Range(3, 90)] private int _subdivisions = 3;
		/// <summary>
		/// The default curve is flat at 1 from time 0 to time 1.
		/// </summary>
		[SerializeField] [CanBeNull] private AnimationCurve _visibility = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
		[SerializeField] private Color _color = Color.white;
		
		public float Radius => _radius;
		public float Witdh => _witdh;
		public int Subdivisions => _subdivisions;
		
		[CanBeNull]
		public AnimationCurve Visibility => _visibility;

		public Color Color => _color;
	}
}
