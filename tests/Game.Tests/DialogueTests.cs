using Puzzle.Scripts.Data.Text;
using Puzzle.Scripts.Visual.Dialog;
using UnityEngine;
using Xunit;
using static Puzzle.Scripts.Data.Text.DialogueSystem;

namespace Game.Tests
{
    public class DialogueTests
    {
        /// <summary>
        /// Keys are "order.id.speaker" with an optional output part: no part gives a speech
        /// balloon, "d" a description, "dTop" one at the top. A node whose answers lead to "end"
        /// ends the dialogue.
        /// </summary>
        private const string Json = @"{
            ""Talk"": {
                ""0.a.npc"": { ""hello"": ""b"" },
                ""1.b.player"": { ""yes"": ""c"", ""no"": ""Other"" },
                ""9.c.npc.dTop"": { ""bye"": ""end"" }
            },
            ""Other"": { ""0.a.npc.d"": { ""other"": ""end"" } }
        }";

        [Fact]
        public void InitBuildsNodesOfEachDialogueAndRejectsAMalformedKey()
        {
            var system = new GameObject("Dialogues").AddComponent<DialogueSystem>();
            Dialogue played = null;
            // Play raises DialogStart with the dialogue it starts.
            system.DialogStart += d => played = (Dialogue)d;

            Assert.True(system.Init(Json));
            Assert.True(system.Play("Talk"));
            // An unknown dialogue name gives false.
            Assert.False(system.Play("Missing"));

            Assert.Equal("a", played.StartNode.Id);
            Assert.Equal(DialogueNodeType.Npc, played.StartNode.NodeType);
            Assert.Equal(NpcOutput.SpeechBalloon, played.StartNode.NpcOutput);
            Assert.Equal("b", played.StartNode.DialogueEntities[0].NextId);

            var choice = played.Get("b");
            Assert.Equal(DialogueNodeType.Player, choice.NodeType);
            Assert.Equal(DialogueFlowType.Flow, choice.FlowType);
            // Answers keep the order of the JSON.
            Assert.Equal(new[] { "yes", "no" }, System.Array.ConvertAll(choice.DialogueEntities, t => t.Id));

            var end = played.Get("c");
            Assert.Equal(DialogueFlowType.End, end.FlowType);
            Assert.Equal(NpcOutput.Description, end.NpcOutput);
            Assert.Equal(DescriptionPanel.Position.Top, end.Position);

            // A key with only two parts makes Init fail.
            Assert.False(system.Init(@"{ ""Bad"": { ""0.a"": { ""x"": ""y"" } } }"));
            Object.Destroy(system.gameObject);
        }
    }
}
