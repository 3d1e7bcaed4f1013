using System;
using System.Collections.Generic;
using System.IO;

namespace Storage
{
	/// <summary>
	/// Хранит строковое содержимое
	/// </summary>
	public class CStorageString : CStorageValue<string>
	{
		/// <summary>
		/// Статический тег для строк - str
		/// </summary>
		public const string StorageTag = "str";

		/// <summary>
		/// Стандартный конструктор
		/// </summary>
		public CStorageString() : base(eStags.eSTAG_STR) { }
		/// <summary>
		/// Конструктор с указанием начального значения
		/// </summary>
		/// <param name="value">Начальное значение</param>
		public CStorageString(string value) : base(eStags.eSTAG_STR, value) { }

		/// <summary>
		/// Конструктор с указанием имени и начального значения
		/// </summary>
		/// <param name="name">Имя</param>
		/// <param name="value">Начальное значение</param>
		public CStorageString(string name, string value) : base(name, eStags.eSTAG_STR, value) { }

		/// <summary>
		/// Возвращает тег строки - str
		/// </summary>
		public override string Datatag() { return StorageTag; }
		/// <summary>
		/// Строки равны, если совпадают
		/// </summary>
		protected override bool IsEqualValues(string Val1, string Val2)
		{
			return (Val1 == Val2);
		}
		/// <summary>
		/// Возвращает копию
		/// </summary>
		public override CStorageItem Clone()
		{
			return new CStorageString(m_Name, m_Value);
		}

		/// <summary>
		/// Преобразует строку в значение. Возвращает строку без изменений
		/// </summary>
		protected override string FromString(string val)
		{
			return val;
		}
	}

}
namespace Storage
{
	// Описывает базовый класс для объектов пользователей CStorageBinary
	public abstract class CRawStorageDataUser
	{
#if (!UNITY_WEBPLAYER && !UNITY_IPHONE && !UNITY_WII && !UNITY_IOS && !UNITY_ANDROID)
		// Вызывается в момент сохранения данных
		public abstract void Serialize(CStorageBinary outFile);
		// Вызывается в момент разбора данных
		public abstract void Deserialize(CStorageBinary inFile);
#endif
		public CRawStorageDataUser()
		{
		}
		public CRawStorageDataUser(CStorageBinary file)
		{
			file.DeserializeToDataUser(this);
		}
	}

}
namespace AI
{
	public class WorldGraph : System.ICloneable
	{
		public struct WorldPos
		{
			public float x, y, z;
			public WorldPos(float _x, float _y, float _z)
			{
				x = _x;
				y = _y;
				z = _z;
			}
			public static readonly WorldPos BAD = new WorldPos(float.NaN, float.NaN, float.NaN);
		}
		/// <summary>
		/// object that can move along path constructed in this graph. Interface class for 
		/// call back methods that determinates indirect impact on path building algorithm.
		/// </summary>
		public interface IWorldGraphUser
		{
			/// <summary>
			/// check vertex can be used to make path for player
			/// </summary>
			/// <param name="v">vertex to check</param>
			/// <returns>true if player can travel through vertex, false otherwise</returns>
			bool isVertexPassable(Vertex v);

			/// <summary>
			/// check vertex can be used to make path for player
			/// </summary>
			/// <param name="uid">vertex uid to check</param>
			/// <returns>true if player can travel through vertex, false otherwise</returns>
			bool isVertexPassable(uint uid);
		}

		static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(WorldGraph));

		public class WorldGraphUserDefault : IWorldGraphUser
		{
			public bool isVertexPassable(WorldGraph.Vertex v)
			{
				return true;
			}

			public bool isVertexPassable(uint uid)
			{
				return true;
			}
		}

		public class Vertex : System.ICloneable
		{
			/// <summary>
			/// vertex position
			/// </summary>
			public Vec3 pos;
			public uint uid = 0xFFFFFFFF;
			public List<Edge> edges;
			public List<Link> links;
			public List<Vertex> openVertexes;
			public string name;
			public int mark;
			public Vertex parent;
			public float weight;
			/// <summary>
			/// ссылка на игровой объект (сделана с целью дебаг визуализации маршрута)
			/// </summary>
			public WeakReference gameObject;

			public Vertex(float x, float y, float z, uint uid, string name, Storage.CStorageBinary lnkData, Storage.CStorageBinary openLinkData)
			{
				pos = new Vec3(x, y, z);
				this.uid = uid;
				this.name = name;
				_linkData = lnkData;
				_openLinkData = openLinkData;
			}

			public bool isNamed { get { return !string.IsNullOrEmpty(name) && !name.EndsWith("."); } }

			public bool isLinked(Vertex v)
			{
				for (int i = 0; i < links.Count; i++)
				{
					if (v.uid == links[i].to.uid)
					{
						return true;
					}
				}
				return false;
			}

			public Link getLink(Vertex v)
			{
				for (int i = 0; i < links.Count; i++)
				{
					if (v.uid == links[i].to.uid)
					{
						return links[i];
					}
				}
				return null;
			}

			public override string ToString()
			{
				return uid.ToString() + " " + (name ?? string.Empty);
			}

			public object Clone()
			{
				return MemberwiseClone();
			}

			internal void parseLinks(WorldGraph worldGraph)
			{
				_parseVertexList(_linkData, worldGraph);
				_parseVisibleVertexList(_openLinkData, worldGraph);

				_linkData = null;
				_openLinkData = null;
			}

			void _parseVertexList(Storage.CStorageBinary linkData, WorldGraph worldGraph)
			{
				if ((linkData == null) || (linkData.Size == 0))
				{
					return;
				}
				if ((linkData.Size % 4) == 0)
				{
					System.IO.BinaryReader readerT = linkData.GetRawReader();
					int linkCount = linkData.Size / 4;
					edges = new List<Edge>(linkCount);
					for (int i = 0; i < linkCount; i++)
					{
						uint linkUid = readerT.ReadUInt32();
						Vertex linkPointT = worldGraph.getVertex(linkUid);
						_log.Assert(linkPointT != null, "Alarm! Broken graph data!");
						// если ничего не найдено, то игнорируем
						if (linkPointT == null)
							continue;

						Edge edge = new Edge(this, linkPointT);
						if (uid < linkPointT.uid)
						{
							worldGraph.edges.Add(edge);
						}
						edges.Add(edge);
					}
				}
				else
					_log.ErrorA("Bad storage size!");
			}

			void _parseVisibleVertexList(Storage.CStorageBinary linkData, WorldGraph worldGraph)
			{
				if ((linkData == null) || (linkData.Size == 0))
				{
					return;
				}
				if ((linkData.Size % 4) == 0)
				{
					System.IO.BinaryReader readerT = linkData.GetRawReader();
					int linkCount = linkData.Size / 4;
					openVertexes = new List<Vertex>(linkCount);
					for (int i = 0; i < linkCount; i++)
					{
						uint linkUid = readerT.ReadUInt32();
						Vertex someVertexT = worldGraph.getVertex(linkUid);
						_log.Assert(someVertexT != null, "Alarm! Broken graph data!");
						// если ничего не найдено, то игнорируем
						if (someVertexT == null)
							continue;

						if (!someVertexT.isNamed)
							continue;

						openVertexes.Add(someVertexT);
					}
				}
				else
					_log.ErrorA("Bad storage size!");
			}

			public Storage.CStorageBinary _linkData;
			public Storage.CStorageBinary _openLinkData;
		}

		public class Edge
		{
			public Edge(Vertex setVertex1, Vertex setVertex2)
			{
				if (setVertex1.uid < setVertex2.uid)
				{
					vertex1 = setVertex1;
					vertex2 = setVertex2;
				}
				else
				{
					vertex1 = setVertex2;
					vertex2 = setVertex1;
				}
			}
			/// <summary>
			/// return other vertex
			/// </summary>
			/// <param name="v">first vertex</param>
			/// <returns>second vertex</returns>
			public Vertex getOtherVertex(Vertex v)
			{
				return vertex1 == v ? vertex2 : vertex1;
			}

			public Vertex vertex1, vertex2;
			public float length = 1f;
		}

		public class Link
		{
			public Link(List<Vertex> setPath)
			{
				path = setPath;
				float pathTotalDist = 0f;
				for (int i = 0; i < setPath.Count - 1; i++)
				{
					float dx = setPath[i + 1].pos.x - setPath[i].pos.x;
					float dy = setPath[i + 1].pos.y - setPath[i].pos.y;
					pathTotalDist += (float)System.Math.Sqrt(dx * dx + dy * dy);
				}
				moveTime = pathTotalDist / getDefaultMoveSpeed();
			}

			public bool isLengthDefined { get; private set; }
			public List<Vertex> path;
			public Vertex from { get { return path[0]; } }
			public Vertex to { get { return path[path.Count - 1]; } }
			public float moveTime { get; private set; }

			/// <summary>
			/// calculate move time using value parameter. This value can take a real speed coefficient from 
			/// game session or speed from storage
			/// </summary>
			/// <param name="value">Speed coef. conversion like: return 'source distance' * speedCoef</param>
			public void defineMoveTime(float value)
			{
				isLengthDefined = true;
				if (value < 0)
					throw new System.ArgumentException("Move time between nodes can not be negative", "value");

				moveTime = value;
			}

			public override string ToString()
			{
				return "from " + from.uid + " to " + to.uid;
			}
		}

		public class MultiLink
		{
			public List<Link> linksChain;
			public MultiLink(List<Link> linksChain)
			{
				this.linksChain = linksChain;
				this.moveTime = 0f;
				this.linksChain.ForEach(l => this.moveTime += l.moveTime);
			}

			public Vertex from { get { return linksChain[0].from; } }

			public Vertex to { get { return linksChain[linksChain.Count - 1].to; } }

			public float moveTime { get; private set; }

			public override string ToString()
			{
				return "from " + from.uid + " to " + to.uid;
			}
		}

		public const int InvalidVertexId = -1;
		public const bool checkStartVertexPassable = false;
		public readonly WorldGraphUserDefault graphUserDefault = new WorldGraphUserDefault();
		public Dictionary<uint, Vertex> vertexes;
		public List<Edge> edges = new List<Edge>();

		public WorldGraph(Storage.CStorageFolder graphData, string vertexNamePrefix)
			: this(graphData, vertexNamePrefix, string.Empty)
		{
		}

		public WorldGraph(Storage.CStorageFolder graphData, string vertexNamePrefix, string msgLocationName)
		{
			this._initFromStorageFolder(graphData, vertexNamePrefix);
			this._postLoadInit(msgLocationName);

			Storage.CStorageFolder folderTmp = ResourceLoader.loadData("kba_node_length");
			loadLengths(folderTmp, msgLocationName);
		}

		public static float getDefaultMoveSpeed()
		{
			if (GameCore.getSession() != null)
			{
				return GameCore.getSession().baseCoefficients.walkSpeed;
			}
			else
			{
				return 4;
			}
		}

		public Vertex getVertex(uint uid)
		{
			Vertex result = null;
			vertexes.TryGetValue(uid, out result);
			return result;
		}

		public void removeMarks()
		{
			if (vertexes != null)
			{
				foreach (KeyValuePair<uint, Vertex> keyAndVertex in vertexes)
				{
					keyAndVertex.Value.mark = 0;
				}
			}
		}

		/// <summary>
		/// Find connection from one vertex to another if exists
		/// </summary>
		/// <param name="from">attachment vertex</param>
		/// <param name="to">vertex attached to end of link</param>
		/// <returns></returns>
		public Link findLink(Vertex from, Vertex to)
		{
			for (int i = 0; i < from.links.Count; i++)
			{
				if (from.links[i].to.uid == to.uid)
				{
					return from.links[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Find connection from one vertex to another if exists
		/// </summary>
		/// <param name="fromUid">vertex attachment vertex id</param>
		/// <param name="toUid">vertex attached to end of link id</param>
		/// <returns>Link or null if none is found</returns>
		public Link findLink(uint fromUid, uint toUid)
		{
			Vertex vertex = getVertex(fromUid);
			if (vertex == null)
				return null;
			for (int i = 0; i < vertex.links.Count; i++)
			{
				if (vertex.links[i].to.uid == toUid)
				{
					return vertex.links[i];
				}
			}
			return null;
		}

		protected void _makeLinks(Vertex source)
		{
			removeMarks();
			source.mark = 1;
			source.links = new List<Link>();

			const int MAX_VERTEXES_COUNT_IN_PATH = 2048 * 2;
			List<Vertex> path = new List<Vertex>(MAX_VERTEXES_COUNT_IN_PATH);
			for (int i = 0; i < MAX_VERTEXES_COUNT_IN_PATH; i++)
			{
				path.Add(null);
			}
			_makeLinksDepthSearch(source, path, 0, source.links);
		}

		protected void _makeLinksDepthSearch(Vertex source, List<Vertex> path, int pathLength, List<Link> links)
		{
			path[pathLength] = source;
			pathLength++;
			if (source.isNamed && pathLength != 1)
			{
				links.Add(new Link(path.GetRange(0, pathLength)));
			}
			else
			{
				if (source.edges == null || source.edges.Count == 0)
				{
					_log.Error("Unlinked node {0}", source.uid);
				}
				else
				{
					for (int i = 0; i < source.edges.Count; i++)
					{
						Vertex next = source.edges[i].getOtherVertex(source);
						if (next.mark == 0)
						{
							next.mark = 1;
							_makeLinksDepthSearch(next, path, pathLength, links);
						}
					}
				}
			}
		}

		protected void _initFromStorageFolder(Storage.CStorageFolder graphData, string vertexNamePrefix)
		{
			if (graphData != null)
			{
				// vertexes
				this.vertexes = new Dictionary<uint, Vertex>(graphData.Items.Count);
				var tmpFolders = new List<Storage.CStorageFolder>(graphData.Items.Count);
				foreach (object element in graphData.Items)
				{
					Storage.CStorageFolder nodeData = element as Storage.CStorageFolder;
					if (nodeData == null)
						continue;
					tmpFolders.Add(nodeData);
					float x = nodeData.GetItemAsFloat("x");
					float y = nodeData.GetItemAsFloat("y");
					float z = nodeData.GetItemAsFloat("z") - 1024;
					uint uid = nodeData.GetItemAsUInt("id");
					string name = nodeData.GetItemAsString("t");
					Storage.CStorageBinary linkData = (Storage.CStorageBinary)nodeData.GetItem("lnk");
					Storage.CStorageBinary openLinkData = (Storage.CStorageBinary)nodeData.GetItem("olnk");
					Vertex vertex = new Vertex(x, y, z, uid, vertexNamePrefix + name, linkData, openLinkData);
					{
						this.vertexes.Add(vertex.uid, vertex);
					}
				}

				foreach (KeyValuePair<uint, Vertex> pairT in this.vertexes)
				{
					pairT.Value.parseLinks(this);
				}
			}
		}

		public void loadLengths(Storage.CStorageFolder data, string resLocationName)
		{
			if (data != null)
			{
				foreach (object element in data.Items)
				{
					Storage.CStorageFolder nodeData = element as Storage.CStorageFolder;
					if (nodeData != null)
					{
						string mapName = nodeData.GetItemAsString("map");
						if (string.IsNullOrEmpty(mapName))
						{
							_log.FatalA("Can't get location name to set length of edge between nodes");
							continue;
						}
						if (mapName != resLocationName) continue;

						int vertex1 = nodeData.GetItemAsInt("id1");
						int vertex2 = nodeData.GetItemAsInt("id2");

						Vertex vertexA = getVertex((uint)vertex1);
						Vertex vertexB = getVertex((uint)vertex2);

						if (vertexA == null || vertexB == null)
						{
							int invertexId = vertexA == null ? vertex1 : vertex2;
							_log.Fatal("Can't find vertex with id={0}, can't read move time", invertexId);
							continue;
						}

						Link linkAB = vertexA.getLink(vertexB);
						Link linkBA = vertexB.getLink(vertexA);

						if (linkAB == null || linkBA == null)
						{
							_log.Fatal("Can't find link between vertices id={0} and id={1}", vertex1, vertex2);
							continue;
						}

						int linkMoveTime = nodeData.GetItemAsInt("len");

						if (linkMoveTime < 0)
						{
							_log.Fatal("Link move time can not be negative, value={0}", linkMoveTime);
							continue;
						}
						float linkLen = (float)linkMoveTime;
						linkAB.defineMoveTime(linkLen);
						linkBA.defineMoveTime(linkLen);
					}
				}
			}
		}

		protected void _postLoadInit(string msgLocationName)
		{
			if (vertexes == null)
			{
				vertexes = new Dictionary<uint, Vertex>();
			}

			int parsedLinks = vertexes.Count;
			if (parsedLinks == 0)
			{
				_log.Error("No vertexes are loaded for location '{0}'", msgLocationName);
			}
			else if (_log.IsDebugEnabled)
			{
				_log.Debug("{0} vertexes are loaded for location '{1}'", parsedLinks, msgLocationName);
			}

			foreach (KeyValuePair<uint, Vertex> keyVertex in vertexes)
			{
				Vertex v = keyVertex.Value;
				if (v.isNamed)
				{
					this._makeLinks(v);
				}
			}
		}

		public bool checkLinkIsPassable(IWorldGraphUser player, Link path)
		{
			return true && player.isVertexPassable(path.to);
		}

		public Vertex findVertexByName(string findName)
		{
			foreach (KeyValuePair<uint, Vertex> keyVertex in vertexes)
			{
				if (keyVertex.Value.name == findName)
				{
					return keyVertex.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Построить путь из одного узла в другой
		/// </summary>
		/// <param name="fromUid">идентификатор стартового узла</param>
		/// <param name="toUid">идентификатор конечного узла</param>
		/// <param name="player">объект, для которого выполняется поиск</param>
		/// <returns></returns>
		public MultiLink makePath(uint fromUid, uint toUid, IWorldGraphUser player)
		{
			Vertex from = getVertex(fromUid);
			if (from == null)
				return null;
			Vertex to = getVertex(toUid);
			if (to == null)
				return null;

			return makePath(from, to, player);
		}

		/// <summary>
		/// Построить путь из одного узла в другой
		/// </summary>
		/// <param name="from">стартовый узел</param>
		/// <param name="to">конечный узел</param>
		/// <param name="player">объект, для которого выполняется поиск</param>
		/// <returns></returns>
		public MultiLink makePath(Vertex from, Vertex to, IWorldGraphUser player)
		{
			if (vertexes == null)
			{
				return null;
			}
			Link connection = from.links.Find(l => l.to == to && l.isLengthDefined);
			if (connection != null)
			{
				if (player.isVertexPassable(connection.to))
				{
					List<Link> linkList = new List<Link>(1);
					linkList.Add(connection);
					return new MultiLink(linkList);
				}
			}

			to.parent = null;
			NGenerics.DataStructures.Heap<NGenerics.DataStructures.Association<float, Vertex>> waitList =
				new NGenerics.DataStructures.Heap<NGenerics.DataStructures.Association<float, Vertex>>(
					NGenerics.Enumerations.HeapType.Minimum, vertexes.Count,
					new NGenerics.Comparers.AssociationKeyComparer<float, Vertex>());
			foreach (KeyValuePair<uint, Vertex> keyVertex in vertexes)
			{
				keyVertex.Value.weight = float.MaxValue;
				keyVertex.Value.mark = 0;
			}

			waitList.Add(new NGenerics.DataStructures.Association<float, Vertex>(0f, from));
			from.weight = 0f;
			while (waitList.Count > 0)
			{
				NGenerics.DataStructures.Association<float, Vertex> vertexAssuciation = waitList.RemoveRoot();
				Vertex v = vertexAssuciation.Value;
				if (v.mark != 0)
				{
					continue;
				}
				v.mark = 1;
				if (to.uid == v.uid)
				{
					break;
				}
				//сначала берем очередной узел,затем движемся к каждому из его линков 
				float pathWeight = v.weight;
				for (int i = 0; i < v.links.Count; i++)
				{
					Vertex linkedVertex = v.links[i].to;
					if (player.isVertexPassable(linkedVertex))
					{
						float newWeight = pathWeight + v.links[i].moveTime;
						if (newWeight < linkedVertex.weight)
						{
							linkedVertex.weight = newWeight;
							linkedVertex.parent = v;
							waitList.Add(new NGenerics.DataStructures.Association<float, Vertex>(
								linkedVertex.weight, linkedVertex));
						}
					}
				}
			}
			//если нет пути из стартового узла в конечный
			if (to.parent == null)
			{
				return null;
			}

			List<Link> tmpAnswer = new List<Link>(vertexes.Count);
			Vertex current = to;
			while (from.uid != current.uid)
			{
				Vertex next = current.parent;
				Link link = next.getLink(current);
				tmpAnswer.Add(link);
				current = next;
			}

			List<Link> pathLinks = new List<Link>(tmpAnswer.Count);

			for (int i = tmpAnswer.Count - 1; i >= 0; i--)
			{
				pathLinks.Add(tmpAnswer[i]);
			}

			return new MultiLink(pathLinks);
		}

		public List<Vec3> constructPath(MultiLink multyLink)
		{
			if (multyLink == null)
				return null;

			List<Vec3> resultPath = new List<Vec3>();
			foreach (Link l in multyLink.linksChain)
			{
				foreach (Vertex v in l.path)
				{
					resultPath.Insert(0, v.pos);
				}
			}
			return resultPath;
		}

		// Реализация IClonable: копирование графа не поддерживается
		public object Clone()
		{
			throw new NotSupportedException("WorldGraph cannot be cloned");
		}
	}
	/// <summary> 
	/// Точка с позицией пешеходного пути в определеннный момент времени
	/// </summary>
	public struct PathPoint
	{
		/// <summary>
		/// worldposition coordinates
		/// </summary>
		public Vec3 p;
		/// <summary> 
		/// path arrival time to point p
		/// </summary>
		public double arrivalTime;
		public float pathLength;

		public PathPoint(Vec3 p, double arrivalTime, float pathLength)
		{
			this.p = p;
			this.arrivalTime = arrivalTime;
			this.pathLength = pathLength;
		}
	}
}
