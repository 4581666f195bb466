namespace Puzzle.Scripts.Logic
{
	using Assets.Puzzle.Scripts.Logic;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

    /// <summary>
    /// Holds tile-to-tile links. The serialized _transitions list is the editable source. Awake
    /// turns it into arrays indexed by id, and Refresh builds a per-tile cache of reachable
    /// PuzzleTiles.
    /// </summary>
    public class InfluenceCollection : MonoBehaviour
    {
		/// <summary>
		/// Singleton field.
		/// </summary>
		private static InfluenceCollection _influenceCollection;

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		/// <remarks>Look for an instance in the scene, if the property0 is null.</remarks>
		public static InfluenceCollection Instance
		{
			get
			{
				if (_influenceCollection != null)
				{
					return _influenceCollection;
				}

				// In play mode AddComponent runs Awake at once, and Awake can already assign the
				// field. The ?? below keeps that first assignment.
				var instance = FindObjectOfType<InfluenceCollection>() ??
					new GameObject(typeof(InfluenceCollection).Name).AddComponent<InfluenceCollection>();

				return _influenceCollection ?? (_influenceCollection = instance);
			}
		}


		/// <summary>
		/// Source editor collection. Definition for colorable puzzle tiles.
		/// </summary>
		[SerializeField, HideInInspector]
		private List<Transition> _transitions;

		/// <summary>
		/// Runtime representation of transitions.
		/// </summary>
		private int[][] _runtimeTransitions;

		/// <summary>
		/// Cache of <see cref="PuzzleTile"/>s for transitions.
		/// </summary>
		private Dictionary<int, List<PuzzleTile>> _allTranitions;
		
		/// <summary>
		/// Add a new transition option.
		/// </summary>
		/// <param name="originId">Ale leading from puzzle tile identifier.</param>
		/// <param name="targetIds">All target puzzle tile identifiers. per: combination origin-target one time available.</param>
		public void AddToOrigin(int originId, int[] targetIds)
		{
			// Does nothing until the singleton field is set, so calls on an instance that has not
			// become the singleton are ignored.
			if (_influenceCollection == null)
				return;

			if (_transitions == null)
			{
				_transitions = new List<Transition>();
			}

			var collection = _transitions.Find(element => element.Origin == originId);
			if (collection == null)
			{
				collection = new Transition(originId);
				_transitions.Add(collection);
			}

			// Targets stay free of duplicates. TryToRemove relies on that, because List.Remove
			// drops only the first match.
			foreach (var id in targetIds)
			{
				if (!collection.Targets.Contains(id))
				{
					collection.Targets.Add(id);
				}
			}
		}

		/// <summary>
		/// Remove a transition option.
		/// </summary>
		/// <param name="id">As origin and/or target puzzle tile identifier.</param>
		/// <remarks>In origin: Remove transition collection from this puzzle tile to all target puzzle tiles. In target: Remove the 'visitor'.</remarks>
		public void TryToRemove(int id)
		{
			if (_influenceCollection == null)
				return;

			if (_transitions == null)
			{
				return;
			}

			// The id is removed both as an origin and from the targets of every other origin.
			var collection = _transitions.Find(element => element.Origin == id);
			if (collection != null)
			{
				_transitions.Remove(collection);
			}

			foreach (var element in _transitions)
			{
				if (element.Targets.Contains(id))
				{
					element.Targets.Remove(id);
				}
			}
		}

		/// <summary>
		/// Gets if a origin identifier is registererd.
		/// </summary>
		/// <param name="originId">The origin puzzle tile identifier to search for.</param>
		/// <returns>Indicates if the origin has a transition.</returns>
		public IEnumerable<int> Targets(int originId)
		{
			if (_transitions == null)
				return null;

			var transition = _transitions.Find(element => element.Origin == originId);
			if (transition == null)
				return null;

			// This is the stored list itself, so changing it changes the serialized data.
			return transition.Targets;
		}

		/// <summary>
		/// Exist a transition.
		/// </summary>
		/// <param name="fromId">Leading for the direction.</param>
		/// <param name="toId">End for the direction.</param>
		/// <returns>Indicates if the direction exist.</returns>
		public bool ExistTransition(int fromId, int toId)
		{
			// Reads the arrays built in Awake. Links added or removed later through AddToOrigin or
			// TryToRemove are not seen here.
			if (_influenceCollection == null ||
				_runtimeTransitions == null ||
				fromId >= _runtimeTransitions.Length ||
				_runtimeTransitions[fromId] == null)
				return false;

			for (var i = 0; i < _runtimeTransitions[fromId].Length; i++)
			{
				if (_runtimeTransitions[fromId][i] == toId)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Gets if a origin identifier is registererd.
		/// </summary>
		/// <param name="originId">The origin puzzle tile identifier to search for.</param>
		/// <returns>Indicates if the origin has a transition.</returns>
		public bool IsOrigin(int originId)
		{
			if (_influenceCollection == null || _transitions == null)
				return false;

			var transition = _transitions.Find(element => element.Origin == originId);
			return transition != null;
		}

		/// <summary>
		/// Transitiones that are based by runtime.
		/// </summary>
		/// <param name="originId">Origin puzzle tile identifier</param>
		/// <returns>all identifiers of transitions</returns>
		public HashSet<int> IdBasedTransitions(int originId)
		{
			// Returns null, not an empty set, for an unknown or empty origin.
			if (_influenceCollection == null ||
				_runtimeTransitions == null ||
				originId < 0 ||
				originId >= _runtimeTransitions.Length ||
				_runtimeTransitions[originId] == null ||
				_runtimeTransitions[originId].Length == 0)
				return null;

			var result = new HashSet<int>();
			for (int i = 0; i < _runtimeTransitions[originId].Length; i++)
			{
				result.Add(_runtimeTransitions[originId][i]);
			}

			return result;
		}

		/// <summary>
		/// Transitiones that are based by runtime.
		/// </summary>
		/// <param name="origin">Origin puzzle tile</param>
		/// <param name="connectedPuzzleTiles">The array to change for found <see cref="PuzzleTile"/>s.</param>
		/// <param name="count">Present index for the next assignment.</param>
		/// <returns>all transitions</returns>
		public void Transitions(PuzzleTile origin, ref PuzzleTile[] connectedPuzzleTiles, ref int count)
		{
			if (_allTranitions == null || _allTranitions.Count == 0 || !_allTranitions.ContainsKey(origin.Id))
				return;

			var tiles = _allTranitions[origin.Id];
			for (int i = 0; i < tiles.Count; i++)
			{
				// Expand only one time. (C# Convention: Array space be increase in more steps.)
				if (connectedPuzzleTiles.Length <= count)
				{
					// Grows by 10 slots whenever the array is full: length 4 with count 4 becomes
					// length 14. Callers must treat count, not Length, as the number of filled
					// entries.
					System.Array.Resize(ref connectedPuzzleTiles, connectedPuzzleTiles.Length + 10);
				}

				// assign
				connectedPuzzleTiles[count] = tiles[i];

				// prepare next assignment
				count++;
			}
		}

		/// <summary>
		/// Gets all transitions from origin puzzle tile.
		/// </summary>
		/// <param name="origin">The origin tile with transitions.</param>
		/// <returns>All tiles with color equals value of origin color.</returns>
		public IEnumerable<PuzzleTile> Transitions(PuzzleTile origin)
		{
			if (_allTranitions == null || _allTranitions.Count == 0 || !_allTranitions.ContainsKey(origin.Id))
				return new Stack<PuzzleTile>();

			// Returns the cached list itself. An unknown origin gets a new empty collection.
			return _allTranitions[origin.Id];
		}

		/// <summary>
		/// Gets all transitions from origin puzzle tile.
		/// </summary>
		/// <param name="origin">The origin tile with transitions.</param>
		/// <param name="color">The color to filter.</param>
		/// <returns>All tiles with color equals value of origin color.</returns>
		public IEnumerable<PuzzleTile> Transitions(PuzzleTile origin, PuzzleTileColor color)
		{
			// A stack reverses the order: cached tiles A, B and C of this color come back as C, B,
			// A.
			var result = new Stack<PuzzleTile>();

			if (_allTranitions == null || _allTranitions.Count == 0 || !_allTranitions.ContainsKey(origin.Id))
				return result;

			foreach (var puzzleTile in _allTranitions[origin.Id])
			{
				if (puzzleTile.TileColor == color)
				{
					result.Push(puzzleTile);
				}
			}

			return result;
		}
		
		/// <summary>
		/// Rebuilds the cache from scratch. Each tile maps to the tiles within the cursor range
		/// plus its explicitly linked targets. The cache is only as current as the last call.
		/// </summary>
		public void Refresh()
		{
			_allTranitions = new Dictionary<int, List<PuzzleTile>>();
			var cursor = Cursor.Instance;
			var radius = cursor.Range;

			var puzzleField = PuzzleTilesContainer.Instance;
			foreach (var puzzleTile in PuzzleTilesContainer.Instance.PuzzleTiles)
			{
				var collection = new List<PuzzleTile>();
				puzzleField.GetInRange(collection, puzzleTile.Transform.position, radius);

				var fromLinkCollection = Targets(puzzleTile.Id);
				if (fromLinkCollection != null)
				{
					foreach (var id in fromLinkCollection)
					{
						var pu = puzzleField.FindById(id);
						if (pu != null)
						{
							collection.Add(pu);
						}
					}
				}

				// Dictionary.Add throws on a repeated key, so tile ids must be unique.
				_allTranitions.Add(puzzleTile.Id, collection);
			}
		}

		#region [Bahaviour Functions]

		/// <summary>
		/// Prepares transitions for access by runtime.
		/// </summary>
		/// <remarks>All transition origins are considered, the last identifier is de navigation key for list extension.</remarks>
		void Awake()
		{
			if (_influenceCollection != null && _influenceCollection != this)
			{
				Destroy(gameObject);
				return;
			}

			_influenceCollection = this;

			// With no stored transitions, _runtimeTransitions stays null. ExistTransition then
			// answers false and IdBasedTransitions answers null.
			if (_transitions != null && _transitions.Count > 0)
			{
				var max = _transitions.Max(transition => transition.Origin);
				// Indexed directly by origin id: origins 2 and 5 give length 6, and slots 0, 1, 3
				// and 4 stay null.
				_runtimeTransitions = new int[max + 1][];

				for (int i = 0; i < _runtimeTransitions.Length; i++)
				{
					var index = _transitions.Find(t => t.Origin == i);
					if (index != null)
					{
						_runtimeTransitions[i] = index.Targets.ToArray();
					}
				}
			}
		}

		void OnDestroy()
		{
			// Only the current singleton clears the field, so destroying a duplicate leaves it
			// alone.
			if (_influenceCollection == this)
				_influenceCollection = null;
		}

		void OnDrawGizmos()
		{
		}

		#endregion

		/// <summary>
		/// Meta object to hold transition information about a puzzle tile.
		/// </summary>
		[System.Serializable]
		class Transition
		{
			/// <summary>
			/// Origin <see cref="PuzzleTile"/>.Id
			/// </summary>
			[SerializeField]
			public int Origin;

			/// <summary>
			/// All connected <see cref="PuzzleTile"/>s.
			/// </summary>
			[SerializeField]
			public List<int> Targets;

			/// <summary>
			/// Create a new transition object.
			/// </summary>
			/// <param name="originName">Origin identifier</param>
			public Transition(int originName)
			{
				Origin = originName;
				Targets = new List<int>();
			}
		}
	}
}
