/*
 * Loads branching dialogues from JSON and plays them in a coroutine. NPC lines appear in the
 * speech balloon or the description panel, and player choices appear in the choice panel. Init or
 * LoadFromResources must run before Play, because they set _initialized. During playback, each
 * text's NextId picks the next node in the same dialogue or, failing that, another dialogue to
 * chain into. Events let other code veto a start, react to each show, hide and choice, and
 * substitute $$key tokens; confirmation callbacks can hold a text at a given state. Update tracks
 * mouse presses, and the auto-advance delay consumes them one at a time.
 */
using Puzzle.Scripts.Visual.Dialog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Puzzle.Scripts.Data.Text
{
	public class DialogueSystem : MonoBehaviour
	{
		#region Entities

		public interface IDialogueEntity
		{
			string Id { get; }
			DialogueEntityType Type { get; }
			IDialogueEntity Parent { get; }
		}

		/// <summary>
		/// One line of dialogue: Id is the StringTable key and NextId names the following node or
		/// dialogue. Confirmations are per-state stacks of callbacks that playback waits on.
		/// </summary>
		public class DialogueText : IDialogueEntity
		{
			private readonly Dictionary<DialogueTextState, Stack<Func<bool>>> _confirmations;

			private DialogueText()
			{
				_confirmations = new Dictionary<DialogueTextState, Stack<Func<bool>>>();
			}

			public string Id { get; private set; }
			public string NextId { get; private set; }
			public DialogueEntityType Type { get { return DialogueEntityType.Text; } }
			public IDialogueEntity Parent { get; private set; }

			/// <summary>
			/// Returns null instead of throwing when id or nextId is null or empty, or when parent
			/// is null.
			/// </summary>
			public static DialogueText New(string id, string nextId, IDialogueEntity parent)
			{
				if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(nextId) || parent == null) { return null; }

				return new DialogueText
				{
					Id = id,
					NextId = nextId,
					Parent = parent
				};
			}

			public void AddConfirmation(DialogueTextState state, Func<bool> func)
			{
				if (!_confirmations.ContainsKey(state)) { _confirmations[state] = new Stack<Func<bool>>(); }

				_confirmations[state].Push(func);
			}

			/// <summary>
			/// Returns a copy, so playback can pop it while the stored callbacks stay for later
			/// runs. The copy constructor enumerates top-first and pushes, so the copy pops in the
			/// order the callbacks were added: adding A then B gives a copy that yields A first,
			/// then B. Returns null when the state has no callbacks.
			/// </summary>
			public Stack<Func<bool>> GetConfirmationStack(DialogueTextState state)
			{
				if (!_confirmations.ContainsKey(state) || _confirmations[state].Count == 0) { return null; }

				return new Stack<Func<bool>>(_confirmations[state]);
			}
		}

		/// <summary>
		/// For an Npc node only the first entry of DialogueEntities is shown; for a Player node
		/// each entry becomes one choice.
		/// </summary>
		public class DialogueNode : IDialogueEntity
		{
			public string Id { get; private set; }
			public DialogueEntityType Type { get { return DialogueEntityType.Node; } }
			public IDialogueEntity Parent { get; private set; }
			public DialogueNodeType NodeType { get; private set; }
			public DialogueFlowType FlowType { get; private set; }
			public NpcOutput NpcOutput { get; private set; }
			public DescriptionPanel.Position Position { get; private set; }
			public DialogueText[] DialogueEntities { get; set; }

			private DialogueNode()
			{
			}

			/// <summary>
			/// Defaults to the speech balloon at HalfBottom, and returns null for an empty id or a
			/// null parent.
			/// </summary>
			public static DialogueNode New(string id, IDialogueEntity parent, DialogueNodeType nodeType, DialogueFlowType flowType)
			{
				if (string.IsNullOrEmpty(id) || parent == null) { return null; }

				return new DialogueNode
				{
					Id = id,
					Parent = parent,
					NodeType = nodeType,
					FlowType = flowType,
					NpcOutput = NpcOutput.SpeechBalloon,
					Position = DescriptionPanel.Position.HalfBottom
				};
			}

			public static DialogueNode New(string id, IDialogueEntity parent, DialogueNodeType nodeType, DialogueFlowType flowType, NpcOutput npcOutput, DescriptionPanel.Position position)
			{
				var node = New(id, parent, nodeType, flowType);
				if (node == null) { return null; }

				node.NpcOutput = npcOutput;
				node.Position = position;

				return node;
			}
		}

		public class Dialogue : IDialogueEntity
		{
			private Dictionary<string, DialogueNode> _dialogueNodes;

			private Dialogue()
			{
			}

			public string Id { get; private set; }
			public DialogueEntityType Type { get { return DialogueEntityType.Dialogue; } }
			public IDialogueEntity Parent { get { return null; } }
			public DialogueNode StartNode { get; private set; }
			/// <summary>
			/// Assigning rebuilds the lookup. A later node with a duplicate Id overwrites an
			/// earlier one, and the last node with FlowType Start becomes StartNode; StartNode
			/// keeps its old value if the new set has none.
			/// </summary>
			public IEnumerable<DialogueNode> DialogueNodes
			{
				get { return _dialogueNodes.Values; }
				set
				{
					_dialogueNodes = new Dictionary<string, DialogueNode>();
					foreach (var node in value)
					{
						if (node.FlowType == DialogueFlowType.Start) { StartNode = node; }
						_dialogueNodes[node.Id] = node;
					}
				}
			}

			/// <summary>
			/// Returns null for an unknown id, which lets Play fall through to a dialogue of that
			/// id or end.
			/// </summary>
			public DialogueNode Get(string id)
			{
				return _dialogueNodes.ContainsKey(id) ? _dialogueNodes[id] : null;
			}

			public static Dialogue New(string id)
			{
				if (string.IsNullOrEmpty(id)) { return null; }

				return new Dialogue
				{
					Id = id
				};
			}
		}

		#endregion

		private static DialogueSystem _dialogueSystem;
		/// <summary>
		/// Returns the instance registered by Awake if there is one, otherwise a component already
		/// in the scene, otherwise a new GameObject with one added. Adding the component runs Awake
		/// at once, and Awake sets the field, so the final ?? keeps that assignment.
		/// </summary>
		public static DialogueSystem Instance
		{
			get
			{
				if (_dialogueSystem != null) { return _dialogueSystem; }

				var nonSingletonInstance = FindObjectOfType<DialogueSystem>()
					?? new GameObject(typeof(DialogueSystem) + "(Singleton)").AddComponent<DialogueSystem>();

				return _dialogueSystem ?? (_dialogueSystem = nonSingletonInstance);
			}
		}

		public string PlayingDialogueId { get; private set; }
		/// <summary>
		/// When handlers are attached, a false result for a dialogue id stops playback before that
		/// dialogue starts.
		/// </summary>
		public event Func<string, bool> ShouldStartDialogue;
		public event Action<IDialogueEntity> DialogStart = (IDialogueEntity dialog) => { };
		public event Action<IDialogueEntity> DialogEnd = (IDialogueEntity dialog) => { };
		public event Action<string> DialogCanceled = (string dialogId) => { };
		public event Action<IDialogueEntity> NpcTextShow = (IDialogueEntity text) => { };
		public event Action<IDialogueEntity> NpcTextHide = (IDialogueEntity text) => { };
		public event Action<IDialogueEntity> PlayerOptionsShow = (IDialogueEntity options) => { };
		public event Action<IDialogueEntity> PlayerOptionsHide = (IDialogueEntity options) => { };
		public event Action<IDialogueEntity> PlayerOptionChoosen = (IDialogueEntity option) => { };
		/// <summary>
		/// Handlers push replacement values for a $$key onto the stack; GetText decides which
		/// pushed value is used.
		/// </summary>
		public event Action<Stack<string>, string> ReplaceKeyWithText = (Stack<string> stack, string s) => { };

		private Dictionary<string, Dialogue> _dialogues;
		private bool _initialized;
		/// <summary>
		/// _hasInput is true while the left mouse button is held, and _inputTaken records that the
		/// current press has already advanced a text.
		/// </summary>
		private bool _hasInput;
		private bool _inputTaken;

		/// <summary>
		/// Expects a JSON object mapping each dialogue id to node objects, and each node object
		/// maps text id to next id. Node keys split on dots into 3 or 4 parts: flow marker, node
		/// id, npc or player, and an optional output style. For example, "0.intro.npc" is the start
		/// node intro shown in a speech balloon, and "1.ask.npc.dTop" uses the description panel at
		/// Top. Any other part count returns false before _initialized is set.
		/// </summary>
		public bool Init(string rawData)
		{
			_dialogues = new Dictionary<string, Dialogue>();

			var rawValue = MiniJSON.Json.Deserialize(rawData);
			var dialogues = (Dictionary<string, object>)rawValue;

			foreach (var dialogue in dialogues)
			{
				var d = Dialogue.New(dialogue.Key);
				var rawNodes = (Dictionary<string, object>)dialogue.Value;

				var nodes = new List<DialogueNode>();
				foreach (var node in rawNodes)
				{
					DialogueNode n;
					var keyParts = node.Key.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
					if (keyParts.Length == 3 || keyParts.Length == 4)
					{
						var nodeType = GetNodeType(keyParts);
						var flowType = GetFlowType(keyParts);
						if (keyParts.Length == 3)
						{
							n = DialogueNode.New(keyParts[1], d, nodeType, flowType);
						}
						else
						{
							NpcOutput npcOutput;
							DescriptionPanel.Position position;
							GetNpcOutputStats(keyParts, out npcOutput, out position);
							n = DialogueNode.New(keyParts[1], d, nodeType, flowType, npcOutput, position);
						}
					}
					else
					{
						return false;
					}

					var rawTexts = (Dictionary<string, object>)node.Value;
					var texts = new List<DialogueText>();
					foreach (var text in rawTexts)
					{
						// The JSON value is cast to string, so each next id must be a JSON string.
						texts.Add(DialogueText.New(text.Key, (string)text.Value, n));
					}

					n.DialogueEntities = texts.ToArray();

					nodes.Add(n);
				}

				d.DialogueNodes = nodes;
				_dialogues[d.Id] = d;
			}

			_initialized = true;

			return true;
		}

		public bool LoadFromResources(string path)
		{
			var rawValue = Resources.Load<TextAsset>(path);
			if (rawValue == null || string.IsNullOrEmpty(rawValue.text)) { return false; }

			return Init(rawValue.text);
		}

		public bool Play(string id, Action<Dialogue> onDone = null)
		{
			// Returns false for an unknown id or before initialization. Otherwise playback runs
			// asynchronously, and onDone is called once per dialogue played, chained ones
			// included.
			if (!_initialized || !_dialogues.ContainsKey(id)) { return false; }

			StartCoroutine(Play(_dialogues[id], onDone));

			return true;
		}

		/// <summary>
		/// The id is captured before it is cleared so that DialogCanceled still receives it.
		/// StopAllCoroutines also ends the delay and confirmation coroutines this component
		/// started.
		/// </summary>
		public void Cancel()
		{
			if (string.IsNullOrEmpty(PlayingDialogueId)) { return; }

			var playingDialogueId = PlayingDialogueId;
			StopAllCoroutines();
			SpeechBalloon.Instance.Clear();
			DescriptionPanel.Instance.Clear();
			ChoicePanel.Instance.Clear();
			PlayingDialogueId = null;
			DialogCanceled(playingDialogueId);
		}

		/// <summary>
		/// A second instance destroys its own GameObject, so only the first stays registered and
		/// survives scene loads.
		/// </summary>
		void Awake()
		{
			if (_dialogueSystem != null && _dialogueSystem != this)
			{
				Destroy(gameObject);
				return;
			}

			_dialogueSystem = this;

			DontDestroyOnLoad(gameObject);

			PlayingDialogueId = null;
		}

		/// <summary>
		/// On the frame a press begins, records a fresh input that has not been taken yet;
		/// releasing the button only clears _hasInput.
		/// </summary>
		void Update()
		{
			if (Input.GetMouseButton(0))
			{
				if (!_hasInput)
				{
					_hasInput = true;
					_inputTaken = false;
				}
			}
			else if (_hasInput)
			{
				_hasInput = false;
			}
		}

		void OnDestroy()
		{
			if (_dialogueSystem == this) { _dialogueSystem = null; }
		}

		/// <summary>
		/// The outer loop plays one dialogue per pass and moves to nextDialogue when the last text
		/// pointed at another dialogue id. The inner loop walks nodes from StartNode until a NextId
		/// matches no node in the current dialogue.
		/// </summary>
		private IEnumerator Play(Dialogue dialogue, Action<Dialogue> onDone = null)
		{
			if (dialogue == null) { yield break; }

			do
			{
				Dialogue nextDialogue = null;

				if (ShouldStartDialogue != null && !ShouldStartDialogue(dialogue.Id))
				{
					Cancel();
					yield break;
				}
					
				PlayingDialogueId = dialogue.Id;
				DialogStart(dialogue);

				var nextNode = dialogue.StartNode;
				while (nextNode != null)
				{
					var done = false;

					switch (nextNode.NodeType)
					{
						case DialogueNodeType.Npc:
							var dialogueText = nextNode.DialogueEntities[0];
							var text = GetText(dialogueText);
							NpcTextShow(dialogueText);
							// BeforeShow confirmations must pass before the text appears. The
							// panel's completion callback then starts the delay, which sets done.
							yield return Confirm(dialogueText, DialogueTextState.BeforeShow);

							switch (nextNode.NpcOutput)
							{
								case NpcOutput.SpeechBalloon:
									SpeechBalloon.Instance.Show(text, () =>
									{
										StartCoroutine(CreateCancelableDelay(dialogueText, text, () =>
										{
											done = true;
										}));
									});
									break;
								case NpcOutput.Description:
									DescriptionPanel.Instance.Show(text,
										nextNode.Position, () => {
										StartCoroutine(CreateCancelableDelay(dialogueText, text, () =>
										{
											done = true;
										}));
									});
									break;
							}

							// The lookup runs before the wait so that nextDialogue is ready
							// afterwards. A NextId that matches neither a node nor a dialogue ends
							// playback after this node.
							nextNode = dialogue.Get(dialogueText.NextId);
							if (nextNode == null && _dialogues.ContainsKey(dialogueText.NextId)) { nextDialogue = _dialogues[dialogueText.NextId]; }

							// Marks any press already underway as taken, so only a press that
							// starts after the text is shown can skip it.
							_hasInput = _inputTaken = true;
							yield return new WaitUntil(() => done);

							NpcTextHide(dialogueText);
							yield return Confirm(dialogueText, DialogueTextState.BeforeHide);

							// Panels stay up between consecutive Npc nodes and are cleared before
							// a choice or the end of the dialogue.
							if (nextNode == null || nextNode.NodeType != DialogueNodeType.Npc)
							{
								SpeechBalloon.Instance.Clear();
								DescriptionPanel.Instance.Clear();
							}

							yield return Confirm(dialogueText, DialogueTextState.Hidden);
							break;
						case DialogueNodeType.Player:
							// The choice lambdas capture nextNode and nextDialogue, so picking a
							// choice sets the path the loop follows next.
							var node = nextNode;
							var choices = new ChoicePanel.Choice[nextNode.DialogueEntities.Length];
							for(var i = 0; i < nextNode.DialogueEntities.Length; i++)
							{
								var dt = nextNode.DialogueEntities[i];
								var t = GetText(dt);
								var localDialogue = dialogue;
								choices[i] = new ChoicePanel.Choice(t, () =>
								{
									nextNode = localDialogue.Get(dt.NextId);
									if (nextNode == null && _dialogues.ContainsKey(dt.NextId)) { nextDialogue = _dialogues[dt.NextId]; }
									PlayerOptionChoosen(dt);
									done = true;
								});
							}

							PlayerOptionsShow(node);
							ChoicePanel.Instance.Show(choices);
							yield return new WaitUntil(() => done);
							ChoicePanel.Instance.Clear();
							PlayerOptionsHide(node);
							break;
					}

					// Waits half a second after every node, the last one included.
					yield return new WaitForSeconds(0.5f);
				}

				DialogEnd(dialogue);
				PlayingDialogueId = null;
				if (onDone != null) { onDone(dialogue); }

				dialogue = nextDialogue;
			} while (dialogue != null);
		}

		/// <summary>
		/// Waits until each callback in turn returns true, then pops it; a callback may be polled
		/// on many frames before that.
		/// </summary>
		static IEnumerator Confirm(DialogueText dialogueText, DialogueTextState state)
		{
			var stack = dialogueText.GetConfirmationStack(state);
			if (stack != null)
			{
				while (stack.Count > 0)
				{
					yield return new WaitUntil(() => stack.Peek()());
					stack.Pop();
				}
			}
		}

		/// <summary>
		/// Without Show confirmations, the text stays for a reading time or until a fresh click.
		/// Chinese or Japanese languages use 0.35 s per character and others 0.55 s per
		/// space-separated word, with a floor of 1.5 s. For example, three words give 1.65 s, two
		/// words give 1.1 s raised to 1.5 s, and a ten-character Japanese line gives 3.5 s.
		/// </summary>
		IEnumerator CreateCancelableDelay(DialogueText dialogueText, string text, Action onDone)
		{
			var stack = dialogueText.GetConfirmationStack(DialogueTextState.Show);
			if (stack == null)
			{
				float delay;
				if (StringTable.Language.Contains("Chinese") || StringTable.Language.Contains("Japanese"))
				{
					delay = text.Length * 0.35f;
				}
				else
				{
					var words = text.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).Length;
					delay = words * 0.55f;
				}

				return CancelableDelay(Mathf.Max(1.5f, delay), () => {
					// Consumes the current press, so one click advances only one text.
					if (_hasInput && !_inputTaken)
					{
						_inputTaken = true;
						return true;
					}

					return false;
				}, onDone);
			}

			// With Show confirmations there is no time limit. Each poll pops every leading
			// callback that returns true, and the delay finishes once the stack is empty.
			return CancelableDelay(float.MaxValue, () =>
			{
				while (stack.Count > 0 && stack.Peek()()) { stack.Pop(); }
				return stack.Count == 0;
			}, onDone);
		}

		/// <summary>
		/// Polls func each frame and finishes when it returns true or the deadline passes, then
		/// calls onDone.
		/// </summary>
		private IEnumerator CancelableDelay(float delay, Func<bool> func, Action onDone)
		{
			var t = Time.time + delay;
			yield return new WaitUntil(() =>
			{
				if (func())
				{
					return true;
				}

				return Time.time >= t;
			});
			onDone();
		}

		private DialogueFlowType GetFlowType(string[] keyParts)
		{
			// "0" gives Start and "9" gives End; anything else gives Flow.
			return keyParts[0] == "0"
				? DialogueFlowType.Start
				: keyParts[0] == "9"
				? DialogueFlowType.End
				: DialogueFlowType.Flow;

		}

		private static DialogueNodeType GetNodeType(string[] keyParts)
		{
			// Only an exact "npc" gives an Npc node; any other third part gives Player.
			return keyParts[2] == "npc"
				? DialogueNodeType.Npc
				: DialogueNodeType.Player;
		}

		/// <summary>
		/// An unrecognised fourth part keeps the speech balloon default, and "d" selects the
		/// description panel at HalfBottom.
		/// </summary>
		private void GetNpcOutputStats(string[] keyParts, out NpcOutput npcOutput, out DescriptionPanel.Position position)
		{
			npcOutput = NpcOutput.SpeechBalloon;
			position = DescriptionPanel.Position.HalfBottom;

			if (keyParts[3] == "d")
			{
				npcOutput = NpcOutput.Description;
			}
			else if (keyParts[3] == "dTop")
			{
				npcOutput = NpcOutput.Description;
				position = DescriptionPanel.Position.Top;
			}
			else if (keyParts[3] == "dMiddle")
			{
				npcOutput = NpcOutput.Description;
				position = DescriptionPanel.Position.Middle;
			}
			else if (keyParts[3] == "dBottom")
			{
				npcOutput = NpcOutput.Description;
				position = DescriptionPanel.Position.Bottom;
			}
		}

		/// <summary>
		/// Collects each $$ followed by word characters and returns null when there are none.
		/// Pushing makes later matches pop first.
		/// </summary>
		private Stack<string> GetKeys(string text)
		{
			Stack<string> keys = null;
			for (var match = Regex.Match(text, @"(\$\$)\w+"); match.Success; match = match.NextMatch())
			{
				keys = keys ?? new Stack<string>();
				keys.Push(match.Value);
			}

			return keys;
		}

		/// <summary>
		/// Each token starts as "[ $$name ]". If handlers push X then Y, popping down to the bottom
		/// leaves X, so the first pushed value wins. Replace changes every occurrence, so a
		/// repeated token is fully replaced on its first pop.
		/// </summary>
		private string GetText(DialogueText dialogueText)
		{
			var text = StringTable.Get(dialogueText.Id);
			var keys = GetKeys(text);
			if (keys != null)
			{
				while (keys.Count > 0)
				{
					var key = keys.Pop();
					var value = "[ " + key + " ]";
					var valueStack = new Stack<string>();
					ReplaceKeyWithText(valueStack, key);
					while(valueStack.Count > 0) { value = valueStack.Pop(); }
					text = text.Replace(key, value);
				}
			}

			return text;
		}

		#region Enums

		public enum DialogueEntityType
		{
			Text,
			Node,
			Setup,
			Dialogue
		}

		public enum DialogueNodeType
		{
			Npc,
			Player
		}

		public enum DialogueFlowType
		{
			Start,
			Flow,
			End
		}

		public enum DialogueTextState
		{
			BeforeShow,
			Show,
			BeforeHide,
			Hidden
		}

		public enum NpcOutput
		{
			SpeechBalloon,
			Description
		}

		#endregion
	}
}
