/*
 * Finds the instance members of a type, public and non-public, that carry a given attribute, and
 * pairs each member with its attribute instance. Results are cached per type until DropCache is
 * called. The generic form fixes the attribute type at compile time with one cache per T; the
 * non-generic form takes the attribute type as an argument and caches per attribute type, then per
 * inspected type. Both return null for null arguments and otherwise the cached list itself, which
 * all callers share.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public sealed class MarkedMember<T> where T : Attribute
{
    public MarkedMember(T attribute, MemberInfo member)
    {
        this.member = member;
        this.attribute = attribute;
    }

    /// <summary>
    /// Each closed generic type has its own static cache, so MarkedMember&lt;A&gt; and
    /// MarkedMember&lt;B&gt; never share entries.
    /// </summary>
    static private Dictionary<Type, List<MarkedMember<T>>> _Cache = new Dictionary<Type, List<MarkedMember<T>>>();

    public MemberInfo member { get; private set; }

    public T attribute { get; private set; }

    public static List<MarkedMember<T>> GetMarkedMembers(Type type)
    {
        List<MarkedMember<T>> result = null;
        if (type != null)
        {
            if (_Cache.ContainsKey(type))
                result = _Cache[type];
            else
            {
                result = new List<MarkedMember<T>>();
                // Only BindingFlags.Instance is passed, so static members are never scanned.
                MemberInfo[] members = type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (MemberInfo member in members)
                    if (Attribute.IsDefined(member, typeof(T)))
                        result.Add(new MarkedMember<T>((T)Attribute.GetCustomAttribute(member, typeof(T), true), member));

                // Types without marked members are cached as an empty list too, so the reflection
                // scan runs once per type.
                _Cache.Add(type, result);
            }
        }
        return result;
    }

    public static void DropCache()
    {
        _Cache.Clear();
    }
}

public sealed class MarkedMember
{
    public MarkedMember(Attribute attribute, MemberInfo member)
    {
        this.member = member;
        this.attribute = attribute;
    }

    static private Dictionary<Type, Dictionary<Type, List<MarkedMember>>> _Cache = new Dictionary<Type, Dictionary<Type, List<MarkedMember>>>();

    public MemberInfo member { get; private set; }

    public Attribute attribute { get; private set; }

    public static List<MarkedMember> GetMarkedMembers(Type attributeType, Type type)
    {
        List<MarkedMember> result = null;
        if (attributeType != null && type != null)
        {
            // The inner dictionary for an attribute type is created on its first request.
            if (!_Cache.ContainsKey(attributeType))
                _Cache.Add(attributeType, new Dictionary<Type, List<MarkedMember>>());

            if (_Cache[attributeType].ContainsKey(type))
                result = _Cache[attributeType][type];
            else
            {
                result = new List<MarkedMember>();
                MemberInfo[] members = type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (MemberInfo member in members)
                    if (Attribute.IsDefined(member, attributeType))
                        result.Add(new MarkedMember(Attribute.GetCustomAttribute(member, attributeType, true), member));

                // Each attribute type and inspected type pair is scanned once and then served from
                // the cache.
                _Cache[attributeType].Add(type, result);
            }
        }
        return result;
    }

    public static void DropCache()
    {
        // Clears the cache for all attribute types at once.
        _Cache.Clear();
    }
}
