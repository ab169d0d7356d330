// Stands in for Borland's Delphi for .NET runtime (Borland.Delphi.System), which no registry serves:
// only the members that src/System.cs calls, written from those callers.
namespace Borland.Delphi
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Supplies the Delphi runtime pieces that the program's classes use: attributes that carry a
    /// unit name, a method kind or an alias type; class references that pair a type handle with a
    /// parent reference; ERuntimeError with a class reference that builds its instances; a Text
    /// record with a device-factory interface; and TObject members worked out by reflection over
    /// the type behind a class reference. In this stub Dispatch ignores every message and Free only
    /// disposes an IDisposable.
    /// </summary>
    public class TUnitNameAttribute : Attribute
    {
        public readonly string UnitName;

        public TUnitNameAttribute(string unitName)
        {
            this.UnitName = unitName;
        }
    }

    public class TMethodAttribute : Attribute
    {
        public readonly int Kind;

        public TMethodAttribute(int kind)
        {
            this.Kind = kind;
        }
    }

    public class TAliasTypeAttribute : Attribute
    {
        public readonly Type AliasType;

        public TAliasTypeAttribute(Type aliasType)
        {
            this.AliasType = aliasType;
        }
    }

    // A class reference: the Delphi class its instance type stands for, and the reference of its parent class.
    public class ClassReference
    {
        protected internal RuntimeTypeHandle FInstanceTypeHandle;
        protected internal ClassReference FClassParent;
    }

    public class ERuntimeError : Exception
    {
        public ERuntimeError()
        {
        }

        public ERuntimeError(string message) :
            base(message)
        {
        }

        public ERuntimeError(string message, Exception innerException) :
            base(message, innerException)
        {
        }

        public class RuntimeErrorClass : ClassReference
        {
            public static readonly ERuntimeError.RuntimeErrorClass RuntimeErrorInstance = new ERuntimeError.RuntimeErrorClass();

            public RuntimeErrorClass()
            {
                this.FInstanceTypeHandle = typeof(ERuntimeError).TypeHandle;
            }

            public virtual object CreateInstance()
            {
                return new ERuntimeError();
            }

            public virtual object CreateInstance(string message)
            {
                return new ERuntimeError(message);
            }

            public virtual object CreateInstance(string message, Exception innerException)
            {
                return new ERuntimeError(message, innerException);
            }
        }
    }

    public class Text
    {
        public string Filename;
        public ushort Mode;
        public TextReader Reader;
        public TextWriter Writer;
    }

    public interface ITextDeviceFactory
    {
        int Open(Text t, ushort Mode);
        int Close(Text t);
    }

    // TObject's members, for any object or class reference.
    public static class TObjectHelper
    {
        private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase;

        public static void Free(object Self)
        {
            IDisposable disposable = Self as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        // The reference of an object's class is the static instance of the class reference nested in its type.
        public static ClassReference ClassType(object Self)
        {
            foreach (Type nested in Self.GetType().GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (nested.IsSubclassOf(typeof(ClassReference)))
                {
                    foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (field.FieldType == nested)
                        {
                            return (ClassReference)field.GetValue(null);
                        }
                    }
                }
            }
            return null;
        }

        public static string ClassName(ClassReference Self)
        {
            return ClassInfo(Self).Name;
        }

        public static bool ClassNameIs(ClassReference Self, string Name)
        {
            return string.Equals(ClassName(Self), Name, StringComparison.OrdinalIgnoreCase);
        }

        public static ClassReference ClassParent(ClassReference Self)
        {
            return Self.FClassParent;
        }

        public static Type ClassInfo(ClassReference Self)
        {
            return Type.GetTypeFromHandle(Self.FInstanceTypeHandle);
        }

        public static bool InheritsFrom(ClassReference Self, ClassReference AClass)
        {
            return AClass != null && ClassInfo(AClass).IsAssignableFrom(ClassInfo(Self));
        }

        public static MemberInfo MethodAddress(ClassReference Self, string AName)
        {
            MemberInfo[] methods = ClassInfo(Self).GetMember(AName, MemberTypes.Method, AllMembers);
            return methods.Length > 0 ? methods[0] : null;
        }

        public static string MethodName(ClassReference Self, MemberInfo ACode)
        {
            return ACode != null && ACode.DeclaringType.IsAssignableFrom(ClassInfo(Self)) ? ACode.Name : "";
        }

        public static object FieldAddress(object Self, string AName)
        {
            return Self.GetType().GetField(AName, AllMembers);
        }

        // No class here has message methods, so each message goes to TObject's DefaultHandler, which does nothing.
        public static void Dispatch(object Self, ref object Message)
        {
        }
    }
}

namespace Borland.Delphi.Units
{
    // The unit class of Borland.Delphi.System: its global routines and variables.
    public class System
    {
        public static readonly global::System.Text.Encoding AnsiEncoding = global::System.Text.Encoding.Default;

        // Compares two strings ordinally: 0 when they are equal.
        public static int CompareStr(string s1, string s2)
        {
            return string.CompareOrdinal(s1, s2);
        }
    }
}
