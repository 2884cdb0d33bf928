/*
 * Builds a grid of one-unit nodes over the level boundaries, marks each node walkable by
 * raycasting down onto floor, wall and wall-trap colliders, and runs A* over that grid.
 * SetLevelBoundaries must be called before any path can be found, because it creates the nodes.
 * After that, a coroutine started in OnEnable rechecks the validity of every node every quarter
 * second. A trap can give a node special neighbours, which replace its four grid neighbours during
 * the search. FindPath writes costs and parents onto the shared Node objects and keeps the last
 * path found for the editor gizmos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class AIPathfinding : MonoBehaviour, IBoundariesEventsHandler
	{
		/// <summary>
		/// One grid cell. Its gCost, hCost and parent are scratch data that FindPath overwrites on
		/// each search, and its indices are used for neighbour lookup and distance.
		/// </summary>
		public class Node
		{
			public Vector2 position;
			public bool valid;
			public int gCost;
			public int hCost;
			public int xIndex;
			public int yIndex;
			public Node parent;
			public List<Node> specialNeighbours = new List<Node>();

			public Node(Vector3 worldPosition, int x, int y)
			{
				xIndex = x;
				yIndex = y;
				// The world Z coordinate is stored in position.y, and the world height is dropped.
				position = new Vector2(worldPosition.x, worldPosition.z);
				PerformValidityCheck();
			}

			public int FCost
			{
				get { return gCost + hCost; }
			}

			public void PerformValidityCheck()
			{
				valid = DoCheck();
			}

			private bool DoCheck()
			{
				// Cleared first so each recheck rebuilds the special links from the trap's current
				// positions.
				specialNeighbours.Clear();
				float rayCastDistance = 20;
				Vector3 rayCastPosition = new Vector3(position.x, 0, position.y);
				// The ray starts at height 19 and travels 20 units down, so it finds colliders
				// between heights 19 and -1, ignoring triggers.
				rayCastPosition.y += rayCastDistance - 1;
				Ray ray = new Ray(rayCastPosition, Vector3.down);
				LayerMask layerMask = Layers.GetLayerMask(Layers.Floor) | Layers.GetLayerMask(Layers.Wall) | Layers.GetLayerMask(Layers.WallTrap);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, rayCastDistance, layerMask, QueryTriggerInteraction.Ignore))
				{
					BaseFloor tileCheck = hit.collider.gameObject.GetComponent<BaseFloor>();
					TileIdentifier tileTypeCheck = hit.collider.gameObject.GetComponent<TileIdentifier>();
					BaseTrap trap = hit.collider.gameObject.GetComponentInParent<BaseTrap>();

					if (trap != null)
					{
						List<Vector3> specialNeighbourPositions = trap.GetPathfindingNeighbourPositions();
						// Reads the static field rather than the Instance property, so special
						// neighbours are gathered only once that field has been set.
						if (specialNeighbourPositions != null && instance != null && specialNeighbourPositions.Count > 0)
						{
							bool isAnyInBounds = false;
							foreach (Vector3 specialNeighbourPosition in specialNeighbourPositions)
							{
								// A position outside the grid is clamped to an edge node and still
								// added. The node is made invalid only when none of the trap's
								// positions are in bounds.
								Node specialNode = instance.GetNodeFromWorldPos(specialNeighbourPosition);
								if (instance.IsPositionInBounds(specialNeighbourPosition))
								{
									isAnyInBounds = true;
								}
								specialNeighbours.Add(specialNode);
							}

							if (!isAnyInBounds)
							{
								return false;
							}
						}
					}

					// This runs before the floor check, so a lava or water tile is unwalkable even
					// if it also carries a floor component.
					if (tileTypeCheck != null)
					{
						if (tileTypeCheck.TileType == LevelGeneration.Tile.Lava || tileTypeCheck.TileType == LevelGeneration.Tile.Water)
						{
							return false;
						}
					}

					if (tileCheck != null)
					{
						return true;
					}

					// A hit with neither a floor component nor a trap marked valid for pathfinding
					// is unwalkable, and so is a ray that hits nothing.
					if (trap != null && trap.ValidForAIPathfinding)
					{
						return true;
					}
				}

				return false;
			}
		}

		private static AIPathfinding instance;
		public static AIPathfinding Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<AIPathfinding>();
				}

				return instance;
			}
		}

		private LevelGeneration.LevelBoundaries boundaries;
		private Node[,] nodeGrid;
		private int gridWidth;
		private int gridHeight;
		private List<Node> lastPath;

		/// <summary>
		/// The grid has one node per world unit, starting at the minimum corner. For example, minX
		/// = -3.5 and maxX = 4 give ceil(7.5) + 1 = 9 columns, at x = -3.5 through 4.5. Each node
		/// raycasts as soon as it is constructed.
		/// </summary>
		public void SetLevelBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries)
		{
			boundaries = levelBoundaries;
			gridWidth = Mathf.CeilToInt(levelBoundaries.maxX - levelBoundaries.minX) + 1;
			gridHeight = Mathf.CeilToInt(levelBoundaries.maxY - levelBoundaries.minY) + 1;
			nodeGrid = new Node[gridWidth, gridHeight];

			for (int x = 0; x < gridWidth; x++)
			{
				for (int y = 0; y < gridHeight; y++)
				{
					Vector3 position = new Vector3(levelBoundaries.minX + x, 0, levelBoundaries.minY + y);
					nodeGrid[x, y] = new Node(position, x, y);
				}
			}
		}

		private void OnEnable()
		{
			StartCoroutine(LoopCoroutine());
		}

		private IEnumerator LoopCoroutine()
		{
			while (true)
			{
				// Skipped until SetLevelBoundaries has built the grid.
				if (nodeGrid != null)
				{
					foreach (Node node in nodeGrid)
					{
						node.PerformValidityCheck();
					}
				}
				yield return new WaitForSeconds(0.25f);
			}
		}

		/// <summary>
		/// Returns the nodes from the step after the start up to the node at endPos, or null if
		/// that node cannot be reached.
		/// </summary>
		public List<Node> CalculatePath(Vector3 startPos, Vector3 endPos)
		{
			return FindPath(startPos, endPos);
		}

		private void OnDrawGizmos()
		{
			if (nodeGrid != null)
			{
				foreach (Node node in nodeGrid)
				{
					Gizmos.color = node.valid ? Color.white : Color.red;
					if (lastPath != null && lastPath.Contains(node))
					{
						Gizmos.color = Color.green;
					}
					Vector3 position = new Vector3(node.position.x, 1, node.position.y);
					Gizmos.DrawWireCube(position, node.valid ? new Vector3(1, .1f, 1) : new Vector3(.75f, .25f, .75f));

					Gizmos.color = Color.green;
					foreach (Node specialNeighbour in node.specialNeighbours)
					{
						Gizmos.DrawLine(new Vector3(node.position.x, .3f, node.position.y), new Vector3(specialNeighbour.position.x, .3f, specialNeighbour.position.y));
					}
				}
			}
		}

		/// <summary>
		/// Checks against the grid's extent rather than maxX. With minX = 0 and gridWidth = 9, any
		/// x from 0 to 8 inclusive is in bounds.
		/// </summary>
		private bool IsPositionInBounds(Vector3 position)
		{
			if (position.x < boundaries.minX || position.z < boundaries.minY || position.x - boundaries.minX > gridWidth - 1 || position.z - boundaries.minY > gridHeight - 1)
			{
				return false;
			}

			return true;
		}

		private Node GetNodeFromWorldPos(Vector3 position)
		{
			// Rounds to the nearest node and then clamps. With minX = 0, x = -2.3 rounds to -2 and
			// clamps to column 0, so out-of-bounds positions map to edge nodes.
			int x = Mathf.RoundToInt(position.x - boundaries.minX);
			int y = Mathf.RoundToInt(position.z - boundaries.minY);

			x = Mathf.Clamp(x, 0, gridWidth - 1);
			y = Mathf.Clamp(y, 0, gridHeight - 1);

			return nodeGrid[x, y];
		}

		/// <summary>
		/// Special neighbours fully replace the grid neighbours. Otherwise it returns the nodes to
		/// the right, up, left and down, skipping any past the grid edge. It does not filter out
		/// invalid nodes; FindPath skips those.
		/// </summary>
		public List<Node> GetNodeNeightbours(Node node)
		{
			List<Node> neighbours = new List<Node>();

			if (node.specialNeighbours != null && node.specialNeighbours.Count > 0)
			{
				foreach (Node specialNeighbour in node.specialNeighbours)
				{
					neighbours.Add(specialNeighbour);
				}
			}
			else
			{
				if (node.xIndex + 1 < gridWidth)
				{
					neighbours.Add(nodeGrid[node.xIndex + 1, node.yIndex]);
				}
				if (node.yIndex + 1 < gridHeight)
				{
					neighbours.Add(nodeGrid[node.xIndex, node.yIndex + 1]);
				}
				if (node.xIndex - 1 >= 0)
				{
					neighbours.Add(nodeGrid[node.xIndex - 1, node.yIndex]);
				}
				if (node.yIndex - 1 >= 0)
				{
					neighbours.Add(nodeGrid[node.xIndex, node.yIndex - 1]);
				}
			}

			return neighbours;
		}

		private List<Node> FindPath(Vector3 startPosition, Vector3 targetPosition)
		{
			List<Node> openSet = new List<Node>();
			List<Node> closedSet = new List<Node>();

			Node startNode = GetNodeFromWorldPos(startPosition);
			Node targetNode = GetNodeFromWorldPos(targetPosition);

			openSet.Add(startNode);

			while (openSet.Count > 0)
			{
				// A linear scan picks the open node with the lowest F cost, and a tie goes to the
				// node with the lower H cost.
				Node currentNode = openSet[0];
				for (int i = 1; i < openSet.Count; i++)
				{
					if (openSet[i].FCost < currentNode.FCost || openSet[i].FCost == currentNode.FCost && openSet[i].hCost < currentNode.hCost)
					{
						currentNode = openSet[i];
					}
				}

				openSet.Remove(currentNode);
				closedSet.Add(currentNode);

				if (currentNode == targetNode)
				{
					List<Node> path = RetracePath(startNode, targetNode);
					lastPath = path;
					return path;
				}

				foreach (Node neighbour in GetNodeNeightbours(currentNode))
				{
					// Only neighbours are checked for validity, so the search may start from an
					// invalid node.
					if (!neighbour.valid || closedSet.Contains(neighbour))
					{
						continue;
					}

					int newMovementCostToNeighbour = currentNode.gCost + GetDistance(currentNode, neighbour);
					// A node not yet in the open set always gets fresh costs, because its gCost
					// may still hold a value from an earlier search.
					if (newMovementCostToNeighbour < neighbour.gCost || !openSet.Contains(neighbour))
					{
						neighbour.gCost = newMovementCostToNeighbour;
						neighbour.hCost = GetDistance(neighbour, targetNode);
						neighbour.parent = currentNode;

						if (!openSet.Contains(neighbour))
						{
							openSet.Add(neighbour);
						}
					}
				}
			}

			// The open set ran out without reaching the target.
			return null;
		}

		/// <summary>
		/// Follows parent links back from the end node. The start node is left out and the end node
		/// included, and the list is reversed so it runs from start to end. If the start and end
		/// are the same node, the result is empty.
		/// </summary>
		private List<Node> RetracePath(Node startNode, Node endNode)
		{
			List<Node> path = new List<Node>();
			Node currentNode = endNode;

			while (currentNode != startNode)
			{
				path.Add(currentNode);
				currentNode = currentNode.parent;
			}
			path.Reverse();

			return path;
		}

		/// <summary>
		/// Manhattan distance in grid indices: from (2,3) to (5,1) it is 3 + 2 = 5. So each grid
		/// step costs 1, and a special-neighbour jump costs its index distance.
		/// </summary>
		private int GetDistance(Node nodeA, Node nodeB)
		{
			int dstX = Mathf.Abs(nodeA.xIndex - nodeB.xIndex);
			int dstY = Mathf.Abs(nodeA.yIndex - nodeB.yIndex);

			return dstX + dstY;
		}
	}
}
