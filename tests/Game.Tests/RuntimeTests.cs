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
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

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
            Assert.NotSame(first, second);
            Assert.NotSame(prefab, second);
            Assert.True(first.activeInHierarchy && second.activeInHierarchy);
            Assert.Equal(0, pool.StoredInstancesCount);

            // each particle was handed its storable by Init and stores itself when its movement is done
            var particle = first.GetComponent<TextParticle>();
            particle.Distance = 1;
            particle.StartAt = Vector3.zero;
            Engine.Step(0.1f);
            Assert.False(second.activeSelf);
            Assert.True(first.activeSelf);
            Engine.Run(1.5f);
            Assert.False(first.activeSelf);
            Assert.Equal(2, pool.StoredInstancesCount);

            var again = new[] { pool.Get(), pool.Get() };
            Assert.Equal(new[] { first, second }.OrderBy(g => g.name), again.OrderBy(g => g.name));
            pool.StoreAll();
            Assert.Equal(2, pool.StoredInstancesCount);

            pool.DestroyAll();
            Object.Destroy(camera);
            Engine.Step(0);
        }

        [Fact]
        public void KeyStateObserverReportsPressAndReleaseOfItsKey()
        {
            var observer = new GameObject("Escape").AddComponent<KeyStateObserver>();
            Set(observer, "_keyCode", KeyCode.Escape);
            var states = new List<KeyStateObserver.KeyState>();
            System.Action<KeyCode, KeyStateObserver.KeyState> record = (code, state) => states.Add(state);
            KeyStateObserver.KeyStateChange += record;

            Engine.SetKey(KeyCode.Escape, true);
            Engine.Step(0.1f);
            Engine.Step(0.1f);
            Engine.SetKey(KeyCode.Escape, false);
            Engine.Step(0.1f);
            Engine.Step(0.1f);

            KeyStateObserver.KeyStateChange -= record;
            Object.Destroy(observer.gameObject);
            Assert.Equal(new[] { KeyStateObserver.KeyState.BeginPress, KeyStateObserver.KeyState.Pressed, KeyStateObserver.KeyState.BeginRelease, KeyStateObserver.KeyState.Released }, states);
        }

        [Fact]
        public void DialoguePlaysFrameByFrameThroughBalloonAndChoices()
        {
            var camera = new GameObject("Camera");
            camera.AddComponent<Camera>();
            var sound = new GameObject("Sound");
            sound.SetActive(false);
            var soundManager = sound.AddComponent<SoundManager>();
            foreach (var field in new[] { "_mainTheme", "_pulseTone", "_soulBreating" })
                Set(soundManager, field, new GameObject(field).AddComponent<AudioSource>());
            sound.AddComponent<AudioSource>();
            sound.SetActive(true);
            var balloon = new GameObject("Balloon");
            balloon.AddComponent<Animator>();
            new GameObject("Speech").AddComponent<Text>().transform.SetParent(balloon.transform);
            balloon.AddComponent<SpeechBalloon>();
            var description = new GameObject("Description");
            description.SetActive(false);
            description.AddComponent<Animator>();
            var descriptionText = new GameObject("Text");
            descriptionText.AddComponent<RectTransform>();
            descriptionText.AddComponent<RectTransformPresets>();
            descriptionText.AddComponent<Text>().transform.SetParent(description.transform);
            Set(description.AddComponent<DescriptionPanel>(), "_panel", descriptionText.GetComponent<RectTransform>());
            description.SetActive(true);
            var panel = new GameObject("Choices");
            panel.SetActive(false);
            panel.AddComponent<Animator>();
            var outline = new GameObject("Outline");
            outline.AddComponent<ChoiceOutline>();
            var line = new GameObject("Choice");
            line.AddComponent<Text>();
            line.AddComponent<EventTrigger>();
            line.transform.SetParent(panel.transform);
            var choicePanel = panel.AddComponent<ChoicePanel>();
            Set(choicePanel, "_outlineAnimator", outline.AddComponent<Animator>());
            Set(choicePanel, "_textLine", line.GetComponent<Text>());
            panel.SetActive(true);
            var system = new GameObject("Dialogues").AddComponent<DialogueSystem>();
            Assert.True(system.Init(@"{ ""Talk"": {
                ""0.a.npc"": { ""hello"": ""b"" },
                ""1.b.player"": { ""yes"": ""c"", ""no"": ""end"" },
                ""9.c.npc"": { ""bye"": ""end"" } } }"));
            var chosen = new List<string>();
            var ended = new List<string>();
            var canceled = new List<string>();
            system.PlayerOptionChoosen += entity => chosen.Add(entity.Id);
            system.DialogEnd += entity => ended.Add(entity.Id);
            system.DialogCanceled += id => canceled.Add(id);
            string Shown() => balloon.GetComponentInChildren<Text>().text;
            GameObject[] Choices() => Engine.AllGameObjects.Where(go => go.name == "Choice(Clone)" && go.activeInHierarchy).ToArray();

            // an npc text is shown until its confirmation returns true
            var confirmed = false;
            system.NpcTextShow += entity => ((DialogueSystem.DialogueText)entity).AddConfirmation(DialogueSystem.DialogueTextState.Show, () => confirmed);
            Assert.True(system.Play("Talk"));
            Engine.Run(5f);
            Assert.Equal("Talk", system.PlayingDialogueId);
            Assert.Empty(Choices());
            confirmed = true;
            Engine.Run(1f);
            Assert.Equal(2, Choices().Length);

            // a click on a choice leads to its node
            Engine.SendPointerEvent(Choices()[0], EventTriggerType.PointerClick);
            Engine.Run(1f);
            Assert.Equal(new[] { "yes" }, chosen);
            Assert.Equal("", Shown());
            Engine.Run(5f);
            Assert.Equal(new[] { "Talk" }, ended);
            Assert.Null(system.PlayingDialogueId);

            // cancel stops a playing dialogue
            system.Play("Talk");
            Engine.Run(0.5f);
            system.Cancel();
            Assert.Equal(new[] { "Talk" }, canceled);
            Assert.Null(system.PlayingDialogueId);

            foreach (var go in new[] { camera, sound, balloon, description, panel, outline, system.gameObject })
                Object.Destroy(go);
            Engine.Step(0);
        }
    }
}
