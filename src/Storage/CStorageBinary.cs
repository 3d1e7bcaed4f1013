using System;
using System.IO;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// Хранит сырые байты (например, списки uid связей узлов графа). В XML - текст в base64:
	/// &lt;bin name="lnk"&gt;AQAAAAIAAAA=&lt;/bin&gt;.
	/// </summary>
	public class CStorageBinary : CStorageItem
	{
		public const string StorageTag = "bin";

		// eStags has no binary tag; binary takes the free value 2 between eSTAG_FOLDER and eSTAG_STR.
		public const eStags BinaryType = (eStags)2;

		private byte[] m_Data = new byte[0];

		#region Constructors
		public CStorageBinary()
			: base(BinaryType)
		{
		}

		public CStorageBinary(string name)
			: base(name, BinaryType)
		{
		}

		public CStorageBinary(string name, byte[] data)
			: base(name, BinaryType)
		{
			m_Data = data ?? new byte[0];
		}
		#endregion

		// Размер данных в байтах
		public int Size
		{
			get { return m_Data.Length; }
		}

		public override string Datatag()
		{
			return StorageTag;
		}

		public override CStorageItem Clone()
		{
			return new CStorageBinary(m_Name, (byte[])m_Data.Clone());
		}

		public override string asString()
		{
			return Convert.ToBase64String(m_Data);
		}

		public override bool Equals(CStorageItem other)
		{
			CStorageBinary o = other as CStorageBinary;
			if (o == null || !base.Equals(other) || o.m_Data.Length != m_Data.Length)
			{
				return false;
			}
			for (int i = 0; i < m_Data.Length; i++)
			{
				if (m_Data[i] != o.m_Data[i])
				{
					return false;
				}
			}
			return true;
		}

		// Читатель с начала данных
		public BinaryReader GetRawReader()
		{
			return new BinaryReader(new MemoryStream(m_Data, false));
		}

		// Новый писатель в память; записанное передаётся в SetRawData
		public static BinaryWriter GetRawWriter()
		{
			return new BinaryWriter(new MemoryStream());
		}

		// Забирает всё, что записано через писатель из GetRawWriter
		public void SetRawData(BinaryWriter writer)
		{
			writer.Flush();
			m_Data = ((MemoryStream)writer.BaseStream).ToArray();
		}

		// Передаёт данные пользователю на разбор
		public void DeserializeToDataUser(CRawStorageDataUser user)
		{
#if (!UNITY_WEBPLAYER && !UNITY_IPHONE && !UNITY_WII && !UNITY_IOS && !UNITY_ANDROID)
			user.Deserialize(this);
#endif
		}

		public override bool Deserialize(XmlNode node)
		{
			ReadName(node);
			string text = node.InnerText.Trim();
			try
			{
				m_Data = Convert.FromBase64String(text);
			}
			catch (FormatException)
			{
				return false;
			}
			return true;
		}
	}
}
