/*
 * Builds the research tree view from a 2D array of graph nodes, one node view per cell, and wires
 * clicks on cells that hold research to the select callback. Initialize must run first, since
 * RefreshNodes reuses the scripts array it fills and expects the same dimensions.
 */
using Infrastructure;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class ResearchGraphScript : MonoBehaviour
    {
        [SerializeField]
        private Transform grid = default;

        [SerializeField]
        private ResearchNodeScript nodePrefab = default;
        protected ResearchGraphNode[,] nodes;
        protected ResearchNodeScript[,] scripts;
        protected Action<ResearchType> selectAction;

        public void Initialize(ResearchGraphNode[,] nodes, Action<ResearchType> selectAction)
        {
            this.selectAction = selectAction;
            this.nodes = nodes;
            this.scripts = new ResearchNodeScript[nodes.SizeX(), nodes.SizeY()];
            grid.DestroyChildren();

            // Cells are created with x as the outer loop and y as the inner loop, so child order
            // in the grid matches GetChildIndex.
            for (int x = 0; x < nodes.SizeX(); x++)
            {
                for (int y = 0; y < nodes.SizeY(); y++)
                {
                    CreateNode(x, y);
                }
            }
        }

        public void RefreshNodes(ResearchGraphNode[,] nodes)
        {
            this.nodes = nodes;
            for (int x = 0; x < nodes.SizeX(); x++)
            {
                for (int y = 0; y < nodes.SizeY(); y++)
                {
                    scripts[x, y].RefreshNode(nodes[x, y]);
                }
            }
        }

        protected void CreateNode(int x, int y)
        {
            var newNode = Utils.InstantiateChild(nodePrefab, grid);
            newNode.Initialize(nodes[x, y], GetItemActions(nodes[x,y].dataNode.research));
            scripts[x, y] = newNode;
        }

        /// <summary>
        /// Gives the index of cell (x, y) in that order; with SizeY 4, cell (2, 1) is child 9.
        /// </summary>
        protected int GetChildIndex(int x, int y)
        {
            return x * nodes.SizeY() + y;
        }
        protected UnityActions GetItemActions(ResearchType research)
        {
            // Empty cells get a null onClick; filled cells pass their research to selectAction.
            return new UnityActions
            {
                onClick = (research != null)
                ? (() =>
                {
                    selectAction(research);
                })
                : null,
            };
        }



    }
}
