/*
 * Runs game components that need the engine's runtime loop in this process. The tests create
 * GameObjects, advance time with Engine.Step and Engine.Run, and send input with Engine.SetKey and
 * Engine.SendPointerEvent. Each test undoes what it touched by destroying its objects,
 * unsubscribing the static handler or reloading the game's dialogues, so later tests do not see
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Puzzle.Scripts.Effects;
using Assets.Puzzle.Scripts.Utility;
using Puzzle.Scripts.Data.Text;
using Puzzle.Scripts.Logic;
using Puzzle.Scripts.Utility.HelperComponents;
using Puzzle.Scripts.Visual.Dialog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Game code that needs the engine's runtime: messages, coroutines, instantiation, events, frames.
    /// </summary>
    public class RuntimeTests
    {
        [Fact]
        public void PoolClonesThePrefabAndReusesWhatIsStored()
        {
            var camera = new GameObject("Camera");
            camera.AddComponent<Camera>();
            var prefab = new GameObject("Particle");
            prefab.AddComponent<TextMesh>();
            prefab.AddComponent<TextParticle>();
            prefab.SetActive(false);
            var pool = new GameObjectsPool(prefab, new GameObject("Pool").transform, 1);

            var first = pool.Get();
            var second = pool.Get();
            // With nothing stored yet, each Get makes a new active clone of the prefab.
            Assert.NotSame(first, second);
            Assert.NotSame(prefab, second);
            Assert.True(first.activeInHierarchy && second.activeInHierarchy);
            Assert.Equal(0, pool.StoredInstancesCount);

            // each particle was handed its storable by Init and stores itself when its movement is done
            var particle = first.GetComponent<TextParticle>();
            // Only the first particle is given a distance and a start. After one 0.1 step the
            // second, left at its defaults, is already stored while the first is still moving.
            particle.Distance = 1;
            particle.StartAt = Vector3.zero;
            Engine.Step(0.1f);
            Assert.False(second.activeSelf);
            Assert.True(first.activeSelf);
            Engine.Run(1.5f);
            Assert.False(first.activeSelf);
            // After 1.5 more the first is done as well, and both are back in the pool.
            Assert.Equal(2, pool.StoredInstancesCount);

            // Gets now hand out the two stored objects instead of new clones. They are compared by
            // name because the order is not fixed.
            var again = new[] { pool.Get(), pool.Get() };
            Assert.Equal(new[] { first, second }.OrderBy(g => g.name), again.OrderBy(g => g.name));
            // StoreAll takes back both handed-out objects.
            pool.StoreAll();
            Assert.Equal(2, pool.StoredInstancesCount);

            pool.DestroyAll();
            Object.Destroy(camera);
            // A zero step lets the pending destroys take effect before the next test.
            Engine.Step(0);
        }

        [Fact]
        public void KeyStateObserverReportsPressAndReleaseOfItsKey()
        {
            var observer = new GameObject("A").AddComponent<KeyStateObserver>();
            // The key is written straight into the private _keyCode field, so the observer watches
            // A.
            Host.Build.Set(observer, "_keyCode", KeyCode.A);
            var states = new List<KeyStateObserver.KeyState>();
            System.Action<KeyCode, KeyStateObserver.KeyState> record = (code, state) => states.Add(state);
            KeyStateObserver.KeyStateChange += record;

            // Two steps with A held report BeginPress and then Pressed. Two steps after release
            // report BeginRelease and then Released.
            Engine.SetKey(KeyCode.A, true);
            Engine.Step(0.1f);
            Engine.Step(0.1f);
            Engine.SetKey(KeyCode.A, false);
            Engine.Step(0.1f);
            Engine.Step(0.1f);

            // KeyStateChange is static, so the handler is removed before any assertion can fail.
            KeyStateObserver.KeyStateChange -= record;
            Object.Destroy(observer.gameObject);
            Assert.Equal(new[] { KeyStateObserver.KeyState.BeginPress, KeyStateObserver.KeyState.Pressed, KeyStateObserver.KeyState.BeginRelease, KeyStateObserver.KeyState.Released }, states);
        }

        [Fact]
        public void DialoguePlaysFrameByFrameThroughBalloonAndChoices()
        {
            GameWorld.Idle();
            var system = DialogueSystem.Instance;
            // Each node maps a text id to the id of the next node. Node b offers two choices, c or
            // end.
            Assert.True(system.Init(@"{ ""Talk"": {
                ""0.a.npc"": { ""mm_quited"": ""b"" },
                ""1.b.player"": { ""mm_Op_0.2"": ""c"", ""mm_Op_1.0"": ""end"" },
                ""9.c.npc"": { ""mm_900.00"": ""end"" } } }"));
            var chosen = new List<string>();
            var ended = new List<string>();
            var canceled = new List<string>();
            system.PlayerOptionChoosen += entity => chosen.Add(entity.Id);
            system.DialogEnd += entity => ended.Add(entity.Id);
            system.DialogCanceled += id => canceled.Add(id);
            // Local helpers read the balloon's current text and the choice clones that are active.
            string Shown() => Object.FindObjectOfType<SpeechBalloon>().GetComponentInChildren<Text>().text;
            GameObject[] Choices() => Engine.AllGameObjects.Where(go => go.name == "Choice(Clone)" && go.activeInHierarchy).ToArray();

            // an npc text is shown until its confirmation returns true
            var confirmed = false;
            // Every npc text gets a Show confirmation that holds it until confirmed turns true.
            System.Action<DialogueSystem.IDialogueEntity> confirm = entity => ((DialogueSystem.DialogueText)entity).AddConfirmation(DialogueSystem.DialogueTextState.Show, () => confirmed);
            system.NpcTextShow += confirm;
            Assert.True(system.Play("Talk"));
            Engine.Run(5f);
            Assert.Equal("Farewell.", Shown());
            Assert.Empty(Choices());
            confirmed = true;
            Engine.Run(1f);
            Assert.Equal(new[] { "More", "Back" }, Choices().Select(c => c.GetComponent<Text>().text));

            // a click on a choice leads to its node
            confirmed = false;
            Engine.SendPointerEvent(Choices()[0], EventTriggerType.PointerClick);
            Engine.Run(1.5f);
            Assert.Equal(new[] { "mm_Op_0.2" }, chosen);
            Assert.Equal("Leaving already?", Shown());
            confirmed = true;
            Engine.Run(2f);
            Assert.Equal(new[] { "Talk" }, ended);
            Assert.Null(system.PlayingDialogueId);

            // cancel stops a playing dialogue
            system.Play("Talk");
            Engine.Run(0.5f);
            system.Cancel();
            Assert.Equal(new[] { "Talk" }, canceled);
            Assert.Null(system.PlayingDialogueId);

            system.NpcTextShow -= confirm;
            // The game's own dialogues are reloaded so later tests do not play the test dialogue.
            system.LoadFromResources("Text/dialogues");
        }
    }
}
