/*
 * Measures the byte length a serialization pass would produce without writing anything: each Add
 * overload adds a fixed width for its type to a running total read through size. Strings and lists
 * carry a 2-byte prefix, and nested data structures recurse by calling serialize with this writer.
 * Reset clears the total, so one instance can measure several objects in turn.
 */
using System;
using System.Collections.Generic;
using Network.Core.RClasses;
using Common.Logger;

namespace Network.Core.BinSaver
{
	public sealed class DummyWriter : ISaver
	{
		private int _mySize;

		public int size { get { return _mySize; } }

		public DummyWriter ()
		{
			this.Reset();
		}

		public void Reset()
		{
			_mySize = 0;
		}

		public void Add(ref char v)
		{
			_mySize += 2;
		}
		
		public void Add(ref int v)
		{
			_mySize += 4;
		}
		public void Add(ref uint v)
		{
			_mySize += 4;
		}
		public void Add(ref float v)
		{
			_mySize += 4;
		}
		public void Add(ref double v)
		{
			_mySize += 8;
		}
		
		public void Add(ref string v)
		{
			_addString(v);
		}
			

		/// <summary>
		/// A string counts 2 bytes of prefix plus 2 bytes per UTF-16 char, and null counts only the
		/// prefix; "abc" adds 8.
		/// </summary>
		void _addString(string v)
		{
			_mySize += 2;
			if (v != null) {
				_mySize += v.Length*2;
			}
		}

		public void Add(ref bool v)
		{
			_mySize += 1;
		}
		
		public void Add(ref short v)
		{
			_mySize += 2;
		}
		public void Add(ref ushort v)
		{
			_mySize += 2;
		}
		
		public void Add(ref byte v)
		{
			_mySize += 1;
		}
		public void Add(ref sbyte v)
		{
			_mySize += 1;
		}

		public void Add(ref long v)
		{
			_mySize += 8;
		}
		public void Add(ref ulong v)
		{
			_mySize += 8;
		}
		
		public void Add(ref Guid v)
		{
			// A Guid is counted in its string form; the default ToString gives 36 characters, so
			// each Guid adds 2 + 72 = 74 bytes.
			this._addString(v.ToString());
		}
		
		public void Add(ref System.DateTime v)
		{
			_mySize += 8;
		}
		
		public void Add(ref System.TimeSpan v)
		{
			_mySize += 8;
		}
		
		///////////////////////////////////////////
		public void Add(ref System.Collections.Generic.List<int> v)
		{			
			// Each list counts a 2-byte prefix plus element width times Count, and a null list
			// counts 2; three ints add 2 + 12 = 14.
			_mySize += 2;
			if (v != null) {
				_mySize += 4 * v.Count;
			}
		}
		
		public void Add(ref System.Collections.Generic.List<uint> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 4 * v.Count;
			}
		}
		
		public void Add(ref System.Collections.Generic.List<float> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 4 * v.Count;
			}
		}
		public void Add(ref System.Collections.Generic.List<double> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 8 * v.Count;
			}
		}
		
		public void Add(ref System.Collections.Generic.List<string> v)
		{			
			_mySize += 2;
			if (v != null) {
				// Each string in a list adds its own 2-byte prefix, so ["ab", null] adds 2 + 6 + 2
				// = 10.
				foreach (string a in v) {
					_addString(a);
				}
			}
		}
		
		public void Add(ref System.Collections.Generic.List<bool> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 1 * v.Count;
			}
		}

		public void Add(ref System.Collections.Generic.List<short> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 2 * v.Count;
			}
		}
		public void Add(ref System.Collections.Generic.List<ushort> v)
		{
			_mySize += 2;
			if (v != null) {
				_mySize += 2 * v.Count;
			}
		}

		public void Add(ref System.Collections.Generic.List<byte> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 1 * v.Count;
			}
		}
		public void Add(ref System.Collections.Generic.List<sbyte> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 1 * v.Count;
			}
		}
		
		public void Add(ref System.Collections.Generic.List<long> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 8 * v.Count;
			}
		}
		public void Add(ref System.Collections.Generic.List<ulong> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 8 * v.Count;
			}
		}
		
		public void Add(ref System.Collections.Generic.List<System.DateTime> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 8 * v.Count;
			}
		}
		
		public void Add(ref System.Collections.Generic.List<System.TimeSpan> v)
		{			
			_mySize += 2;
			if (v != null) {
				_mySize += 8 * v.Count;
			}
		}
		
		public void Add<T>(ref System.Collections.Generic.List<T> v) where T : IDataStruct, new()
		{			
			_mySize += 2;
			if (v != null) {
				foreach (T a in v) {
					// Each element adds 1 byte before its own serialized content.
					_mySize += 1;
					a.serialize(this);
				}
			}
		}
		
		///////////////////////////////////////////
		
		public void Add<T> (ref T v) where T : IDataStruct, new()
		{
			// One byte is counted whether or not v is null; content is added only for a non-null
			// value.
			_mySize += 1;
			if (v != null) {
				v.serialize((ISaver) this);
			}
		}
		
		public void AddRObj<T>(ref T v) where T : REntityBase
		{
			this._addRObj();
		}
				
		private void _addRObj()
		{
			// Every referenced entity counts a fixed 18 bytes (2 + 4×4), whatever its contents.
			this._mySize += 2;
			this._mySize += 4;
			this._mySize += 4;
			this._mySize += 4;
			this._mySize += 4;
		}
		
		public void AddListOfRObjs<T>(ref List<T> v) where T : REntityBase
		{
			this._mySize += 2;
			// Count is read directly, so v must not be null here.
			int count = v.Count;
			for (int i = 0; i < count; i++) {
				this._addRObj();
			}
		}

		public bool isReader()
		{
			// Reports this saver as a writer, not a reader.
			return false;
		}
	}
}
