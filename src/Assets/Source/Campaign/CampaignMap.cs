/*
 * Builds the campaign map. Each config node gets a prefab instance placed under the matching
 * nodeLocations entry. Level prefabs get sequential level numbers and forward taps to the page,
 * and treasure prefabs get their own init. mapNodes lists the instances in config order, and the
 * later refresh and treasure calls index it with config node indices. Treasure locations are moved
 * to the end of their sibling order once all nodes are placed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CampaignMap : MonoBehaviour
{
    [SerializeField] public List<GameObject> nodeLocations;
    [SerializeField] private GameObject defaultLevelPrefab;
    [SerializeField] private GameObject defaultTreasurePrefab;

    private List<GameObject> mapNodes;
    private CampaignPage parent;

    public void Init(CampaignPage page)
    {
        parent = page;

        mapNodes = new List<GameObject>();
        List<GameObject> treasureNodes = new List<GameObject>();
        CampaignProgress progress = GameManager.Instance.userData.User.campaignProgress.GetProgressForCampaign(parent.campaign.campaignId);
        // levelNumber counts only level nodes, so treasure nodes don't take a number. Levels,
        // treasure, then a level are numbered 1 and 2.
        int levelNumber = 1;
        for (int i = 0; i < page.campaign.nodes.Count; ++i)
        {
            // Building stops and logs when the config has more nodes than the map has locations.
            if (i >= nodeLocations.Count)
            {
                BLLogger.LogError("mismatch between UI and config on number of nodes");
                break;
            }

            CampaignNode node = page.campaign.nodes[i];

            // The prefab is looked up by name under Resources and falls back to a default chosen
            // by node type.
            GameObject nodePrefab = Resources.Load<GameObject>(node.prefabName);
            if (nodePrefab == null)
            {
                if (node is CampaignLevelNode)
                {
                    nodePrefab = defaultLevelPrefab;
                }
                else
                {
                    nodePrefab = defaultTreasurePrefab;
                }
            }

            GameObject go = Instantiate(nodePrefab);

            CampaignLevelNodeUI uiNode = go.GetComponent<CampaignLevelNodeUI>();
            if (uiNode != null)
            {
                uiNode.Init(i, levelNumber, progress);
                uiNode.tapAction = (index => { page.OnNodeTapped(index); });
                levelNumber++;
            }
            else
            {
                CampaignTreasureNodeUI treasureNode = go.GetComponent<CampaignTreasureNodeUI>();
                if (treasureNode != null)
                {
                    treasureNode.Init(i, progress);
                    // The location object is stored, not the instance, so the whole slot is moved
                    // in the sibling order later.
                    treasureNodes.Add(nodeLocations[i]);
                }
                else
                {
                    // A prefab with neither component is not parented or added to mapNodes, so
                    // later mapNodes indices no longer match config indices.
                    continue;
                }
            }

            go.transform.SetParent(nodeLocations[i].transform, false);
            mapNodes.Add(go);
        }

        // make sure the treasure nodes are above the path
        foreach (GameObject treasure in treasureNodes)
        {
            // The last sibling is drawn last in UI order, which puts treasure slots over the path.
            treasure.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Refreshes the unlocked node and the one before it. Index 3 refreshes 2 and 3, while index 1
    /// refreshes only 1 because the check needs index - 1 &gt; 0.
    /// </summary>
    public void OnNodeUnlocked(int index)
    {
        // it is positive so that the lock sprite can de-render if it was obscured by the path
        if (index - 1 > 0 && index - 1 < mapNodes.Count)
        {
            RefreshNodeVisuals(index - 1);
        }

        if (index < mapNodes.Count)
        {
            RefreshNodeVisuals(index);
        }
    }

    private void RefreshNodeVisuals(int index)
    {
        CampaignLevelNodeUI levelNode = mapNodes[index].GetComponent<CampaignLevelNodeUI>();
        if (levelNode != null)
        {
            levelNode.Refresh();
        }
        else
        {
            CampaignTreasureNodeUI treasureNode = mapNodes[index].GetComponent<CampaignTreasureNodeUI>();
            if (treasureNode != null)
            {
                treasureNode.Refresh();
            }
        }
    }

    /// <summary>
    /// Waits for the treasure's open animation. For a non-treasure node it finishes at once.
    /// </summary>
    public IEnumerator OpenTreasure(int index)
    {
        CampaignTreasureNodeUI treasure = mapNodes[index].GetComponent<CampaignTreasureNodeUI>();
        if (treasure != null)
        {
            yield return StartCoroutine(treasure.OnOpenTreasure());
        }
    }

    public void RevealTreasure(int index)
    {
        CampaignTreasureNodeUI treasure = mapNodes[index].GetComponent<CampaignTreasureNodeUI>();
        if (treasure != null)
        {
            treasure.RevealForIntro();
        }
    }
}
