using System;
using System.Collections.Generic;
using System.Reflection;

using Common;
using Common.Logger;

namespace Gui
{
    /// <summary>
    /// The class that holds binding keys and relates them to <see cref="BindAttributeAttribute"/>.
    /// </summary>
    public sealed class AttributeBindings
    {
        //###############################################################################################################
        #region Data
        //###############################################################################################################

        private Dictionary<string, MarkedMember> _bindings;

        private static Logger          _logger = Logger.get(typeof(AttributeBindings));
        /// <summary>
        /// The per-type cache is shared by every instance, so all AttributeBindings for one type
        /// use the same dictionary.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, MarkedMember>> _cache = 
            new Dictionary<Type, Dictionary<string, MarkedMember>>();

        #endregion

        //###############################################################################################################
        #region Constructors
        //###############################################################################################################

        /// <summary>
        /// Parses the type and gets all the attributes with class of <see cref="BindAttributeAttribute"/>.
        /// </summary>
        /// <param name="type">The type to analyze.</param>
        public AttributeBindings(Type type)
        {
            // A cached type is never rescanned, so its attributes are read by reflection only once
            // per process.
            if (_cache.ContainsKey(type))
            {
                _bindings = _cache[type];
            }
            else
            {
                _bindings = new Dictionary<string, MarkedMember>();
                var bindingAttrs = MarkedMember.GetMarkedMembers(type, 
                    typeof (BindAttributeAttribute), true);
                foreach (var attr in bindingAttrs)
                {
                    var a = (BindAttributeAttribute)attr.attribute;
                    // An empty key could never be looked up, since Contains rejects it, so it is
                    // dropped here.
                    if (string.IsNullOrEmpty(a.BindingKey))
                    {
                        _logger.Error("{0}.{1} binding attribute skipped. Empty binding key.",
                            type, attr.member.Name);
                    }
                    else if (_bindings.ContainsKey(a.BindingKey))
                    {
                        // On a duplicate key, the first member returned by GetMarkedMembers wins;
                        // later ones are logged and ignored.
                        _logger.Error("{0}.{1} binding attribute skipped. Duplicate key \"{2}\".",
                            type, attr.member.Name, a.BindingKey);
                    }
                    else
                    {
                        _bindings.Add(a.BindingKey, attr);
                    }
                }
                // The result is cached even when empty, so types without marked members are not
                // scanned again.
                _cache.Add(type, _bindings);
            }
        }

        #endregion

        //###############################################################################################################
        #region Public methods
        //###############################################################################################################

        /// <summary>
        /// Does the type have the member marked with the attribute with specified key.
        /// </summary>
        /// <param name="bindingKey">Key for <see cref="BindingAttribute.BindingKey"/>.</param>
        /// <returns>True if member with specified key had been found.</returns>
        public bool Contains(string bindingKey)
        {
            // A null or empty key returns false here instead of letting ContainsKey throw on null.
            return !string.IsNullOrEmpty(bindingKey) && _bindings.Count > 0 
                && _bindings.ContainsKey(bindingKey);
        }

        /// <summary>
        /// Finds the member of <paramref name="acceptor"/> object marked with attribute with specified 
        /// <paramref name="bindingKey"/> and passes the <paramref name="value"/> to it.
        /// </summary>
        /// <param name="bindingKey">The key to find a member.</param>
        /// <param name="acceptor">The object that is searched for member.</param>
        /// <param name="value">The value being passed to the member with specified <paramref name="bindingKey"/>.</param>
        public void Bind(string bindingKey, object acceptor, object value)
        {
            // None of these checks throw; each one logs and returns, so a bad call never
            // interrupts the caller.
            if (string.IsNullOrEmpty(bindingKey))
            {
                _logger.Error("Failed to bind attribute. Empty binding key. Acceptor type: {0}.",
                    acceptor == null ? "null" : acceptor.GetType().ToString());
                return;
            }

            if (acceptor == null)
            {
                _logger.Error("Failed to bind attribute \"{0}\". Acceptor is null.",
                    bindingKey);
                return;
            }

            if (!Contains(bindingKey))
            {
                _logger.Error("Failed to bind attribute. Binding key \"{0}\" not found. Acceptor type: {1}.",
                    bindingKey, acceptor.GetType());
                return;
            }

            try
            {
                var member = _bindings[bindingKey];

                if (member.member is FieldInfo)
                {
                    var propInfo = (FieldInfo)member.member;
                    // value must be a string or null; any other type makes the cast throw, which
                    // the catch below logs. The string is parsed into the field's type.
                    propInfo.SetValue(acceptor, Common.Convert.Parse(propInfo.FieldType, (string)value));
                }
                else if (member.member is PropertyInfo)
                {
                    var propInfo = (PropertyInfo)member.member;
                    propInfo.SetValue(acceptor, Common.Convert.Parse(propInfo.PropertyType, (string)value), null);
                }
                else
                {
                    // AttributeUsage allows only fields and properties, so this branch guards
                    // against any other member kind.
                    _logger.Error("Failed to bind attribute\"{0}\". {1}.{2} must be a data member. Acceptor type: {3}.",
                        bindingKey, member.member.ReflectedType, member.member.Name, acceptor.GetType());
                }
            }
            catch (Exception e)
            {
                // Failures from the cast, from parsing or from SetValue are logged and never
                // rethrown.
                _logger.Error("Failed to bind attribute \"{0}\". Acceptor type: {1}.\n{2}", 
                    bindingKey, acceptor.GetType(), e.ToString());
            }
        }

        #endregion
    }

    /// <summary>
    /// The class that holds binding keys and relates them to <see cref="BindWidgetAttribute"/>.
    /// </summary>
    public sealed class WidgetBindings
    {
        //###############################################################################################################
        #region Data
        //###############################################################################################################

        private Dictionary<string, MarkedMember> _bindings;

        private static Logger          _logger = Logger.get(typeof(WidgetBindings));
        /// <summary>
        /// This cache is separate from the one in AttributeBindings, so one type is scanned once
        /// for each kind of binding.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, MarkedMember>> _cache = 
            new Dictionary<Type, Dictionary<string, MarkedMember>>();

        #endregion

        //###############################################################################################################
        #region Constructors
        //###############################################################################################################

        /// <summary>
        /// Parses the type and gets all the attributes with class of <see cref="BindWidgetAttribute"/>.
        /// </summary>
        /// <param name="type">The type to analyze.</param>
        public WidgetBindings(Type type)
        {
            // A cached type is never rescanned, so its widget bindings are fixed after the first
            // construction for that type.
            if (_cache.ContainsKey(type))
            {
                _bindings = _cache[type];
            }
            else
            {
                _bindings = new Dictionary<string, MarkedMember>();
                var bindingAttrs = MarkedMember.GetMarkedMembers(type, 
                    typeof (BindWidgetAttribute), true);
                foreach (var attr in bindingAttrs)
                {
                    var a = (BindWidgetAttribute)attr.attribute;
                    // Empty keys are dropped, because Contains would never match them.
                    if (string.IsNullOrEmpty(a.BindingKey))
                    {
                        _logger.Error("{0}.{1} binding attribute skipped. Empty binding key.",
                            type, attr.member.Name);
                    }
                    else if (_bindings.ContainsKey(a.BindingKey))
                    {
                        // On a duplicate key, the first member returned by GetMarkedMembers wins;
                        // later ones are logged and ignored.
                        _logger.Error("{0}.{1} binding attribute skipped. Duplicate key \"{2}\".",
                            type, attr.member.Name, a.BindingKey);
                    }
                    else
                    {
                        _bindings.Add(a.BindingKey, attr);
                    }
                }
                // The result is cached even when empty, so types with no bound widgets are not
                // scanned again.
                _cache.Add(type, _bindings);
            }
        }

        #endregion

        //###############################################################################################################
        #region Public methods
        //###############################################################################################################

        /// <summary>
        /// Does the type have the member marked with the attribute with specified key.
        /// </summary>
        /// <param name="bindingKey">Key for <see cref="BindingAttribute.BindingKey"/>.</param>
        /// <returns>True if member with specified key had been found.</returns>
        public bool Contains(string bindingKey)
        {
            // A null or empty key returns false here instead of letting ContainsKey throw on null.
            return !string.IsNullOrEmpty(bindingKey) && _bindings.Count > 0 
                && _bindings.ContainsKey(bindingKey);
        }

        /// <summary>
        /// Finds the member of <paramref name="acceptor"/> object marked with attribute with specified 
        /// <paramref name="bindingKey"/> and passes the <paramref name="value"/> to it.
        /// </summary>
        /// <param name="bindingKey">The key to find a member.</param>
        /// <param name="acceptor">The object that is searched for member.</param>
        /// <param name="value">The value being passed to the member with specified <paramref name="bindingKey"/>.</param>
        public void Bind(string bindingKey, object acceptor, object value)
        {
            if (string.IsNullOrEmpty(bindingKey))
            {
                _logger.Error("Failed to bind widget. Empty binding key.");
                return;
            }

            if (acceptor == null)
            {
                _logger.Error("Failed to bind widget. Acceptor is null.");
                return;
            }

            if (!Contains(bindingKey))
            {
                // A missing key is only a warning here, whereas AttributeBindings logs it as an
                // error.
                _logger.Warn("Failed to bind widget. Binding key \"{0}\" not found.", bindingKey);
                return;
            }

            try
            {
                var member = _bindings[bindingKey];

                if (member.member is FieldInfo)
                {
                    var propInfo = (FieldInfo)member.member;
                    // value is assigned as is, with no conversion; a value the member's type
                    // cannot hold makes SetValue throw, and the catch below logs it.
                    propInfo.SetValue(acceptor, value);
                }
                else if (member.member is PropertyInfo)
                {
                    var propInfo = (PropertyInfo)member.member;
                    propInfo.SetValue(acceptor, value, null);
                }
                else
                {
                    _logger.Error("Failed to bind widget \"{0}\". {1}.{2} must be a data member.",
                        bindingKey, member.member.ReflectedType, member.member.Name);
                }
            }
            catch (Exception e)
            {
                // Every failure is logged and swallowed, so one bad binding does not stop later
                // ones.
                _logger.Error("Failed to bind widget \"{0}\". {1}", bindingKey, e.ToString());
            }
        }

        /// <summary>
        /// Sets all the bound members of <paramref name="target"/> to null.
        /// </summary>
        /// <param name="target">The object owning the bound members.</param>
        public void Reset(object target)
        {
            // Nothing is cleared for types without bound members.
            if (_bindings == null || _bindings.Count == 0)
                return;

            foreach (var member in _bindings.Values)
            {
                // Unlike Bind, this loop has no try block, so a failing SetValue, for example on a
                // null target, propagates to the caller.
                if (member.member is FieldInfo)
                {
                    var propInfo = (FieldInfo)member.member;
                    propInfo.SetValue(target, null);
                }
                else if (member.member is PropertyInfo)
                {
                    var propInfo = (PropertyInfo)member.member;
                    propInfo.SetValue(target, null, null);
                }
            }
        }

        #endregion
    }
}
