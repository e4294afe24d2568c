// Stand-in for VIDE Dialogues (VIDE_Assign, VIDE_Data). The dialogue graphs are made in VIDE's
// editor and are not here, so a dialogue is read, when it begins, from the text asset
// Resources/Dialogues/<assignedDialogue> (.json): an array of nodes, the first one the start,
//   [ { "id": 0, "isPlayer": false, "comments": ["Hi."], "extraData": "", "next": [1] },
//     { "id": 1, "isPlayer": true, "comments": ["Hi!", "Bye."], "commentExtraData": ["5", "-5"], "next": [2, -1] } ]
// An NPC node shows its comments one by one and then goes to next[0]; a player node goes to
// next[selectedOption]; a missing or unknown next ends the dialogue. What a dialogue means (its
// extraData, the love changes) stays in the game's code.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class VIDE_Assign : MonoBehaviour
{
    public string assignedDialogue;
}

public static class VIDE_Data
{
    public class NodeData
    {
        public int nodeID;
        public bool currentIsPlayer;
        public string[] npcComment = new string[0];
        public int npcCommentIndex;
        public string[] playerComments = new string[0];
        public string[] playerCommentExtraData = new string[0];
        public string extraData = string.Empty;
        public int selectedOption;
    }

    private class Node
    {
        public int id;
        public bool isPlayer;
        public string[] comments = new string[0];
        public string[] commentExtraData = new string[0];
        public string extraData = string.Empty;
        public int[] next = new int[0];
    }

    public delegate void NodeEvent(NodeData data);

    public static event NodeEvent OnNodeChange;
    public static event NodeEvent OnEnd;

    /// <summary>The node being shown; null while no dialogue is active.</summary>
    public static NodeData nodeData;

    private static List<Node> dialogue;

    static VIDE_Data()
    {
        Engine.Resetting += () => { EndDialogue(); OnNodeChange = null; OnEnd = null; };
    }

    /// <summary>Accepted; each dialogue is read when it begins.</summary>
    public static void LoadDialogues()
    {
    }

    /// <summary>Starts the assigned dialogue at its first node and raises OnNodeChange; a dialogue that is not there is logged and nothing starts.</summary>
    public static NodeData BeginDialogue(VIDE_Assign assign)
    {
        var asset = Resources.Load<TextAsset>("Dialogues/" + assign.assignedDialogue);
        if (asset == null)
        {
            Debug.LogError("VIDE: dialogue " + assign.assignedDialogue + " not found");
            return null;
        }
        dialogue = JsonSerializer.Deserialize<List<Node>>(asset.text, new JsonSerializerOptions { IncludeFields = true });
        return GoTo(dialogue.Count > 0 ? dialogue[0].id : -1);
    }

    /// <summary>The next comment of an NPC node, else the node its link (or the selected option's) leads to; at the end OnEnd is raised.</summary>
    public static NodeData Next()
    {
        if (nodeData == null) return null;
        if (!nodeData.currentIsPlayer && nodeData.npcCommentIndex < nodeData.npcComment.Length - 1)
        {
            nodeData.npcCommentIndex++;
            OnNodeChange?.Invoke(nodeData);
            return nodeData;
        }
        Node node = dialogue.First(n => n.id == nodeData.nodeID);
        int option = nodeData.currentIsPlayer ? nodeData.selectedOption : 0;
        return GoTo(option < node.next.Length ? node.next[option] : -1);
    }

    public static void EndDialogue()
    {
        nodeData = null;
        dialogue = null;
    }

    private static NodeData GoTo(int id)
    {
        Node node = dialogue.FirstOrDefault(n => n.id == id);
        if (node == null)
        {
            if (nodeData != null) OnEnd?.Invoke(nodeData);
            return nodeData;
        }
        nodeData = new NodeData
        {
            nodeID = node.id,
            currentIsPlayer = node.isPlayer,
            npcComment = node.isPlayer ? new string[0] : node.comments,
            playerComments = node.isPlayer ? node.comments : new string[0],
            playerCommentExtraData = node.comments.Select((c, i) => i < node.commentExtraData.Length ? node.commentExtraData[i] : string.Empty).ToArray(),
            extraData = node.extraData
        };
        OnNodeChange?.Invoke(nodeData);
        return nodeData;
    }
}
