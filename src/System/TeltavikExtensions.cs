/*
 * Thin extension methods that forward to System.Type reflection members, plus helpers for listing
 * the executing assembly's types and reading the current thread's managed id; MarkedType uses two
 * of them to scan for attributed types.
 */
using System;
using System.Reflection;
using System.Threading;

namespace System
{
	public static class TeltavikExtensions
	{
		public static bool IsTypeClass(this System.Type t)
		{
			return t.IsClass;
		}
		public static bool IsTypeEnum(this System.Type t)
		{
			return t.IsEnum;
		}
		public static bool IsTypeGenericType(this System.Type t)
		{
			return t.IsGenericType;
		}
		public static System.Type GetBaseType( this Type t )
		{
			return t.BaseType;
		}
        /// <summary>
        /// Returns attributes assignable to T as object[]; inherited also includes those declared
        /// on base classes.
        /// </summary>
        public static object[] GetCustomAttributes<T> ( this System.Type type, bool inherited ) where T :Attribute
        {
            return type.GetCustomAttributes( typeof(T), inherited ) ;
        }
		public static bool IsTypeValueType( this System.Type t )
		{
			return t.IsValueType;
		}
        public static TypeCode GetTypeCode(this System.Type type)
        {
            return Type.GetTypeCode(type);
        }

        /// <summary>
        /// GetExecutingAssembly is the assembly holding this code, so callers scan only its types.
        /// </summary>
        public static Type[] GetExecutingAssemblyTypes()
        {
            return Assembly.GetExecutingAssembly().GetTypes();
        }

		/// <summary>
		/// ID потока, который в данный момент выполняется.
		/// </summary>
		public static int ManagedThreadId
		{
			get { return Thread.CurrentThread.ManagedThreadId; }
		}
	}
}
