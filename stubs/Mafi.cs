// Stand-in for the host game's assemblies: logging, small value types, the dependency resolver,
// serialization and localization, as plain as the mod's calls allow. No game logic lives here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Mafi
{
    public static class Log
    {
        public static void Info(string message) => Console.WriteLine("[Info] " + message);
        public static void Error(string message) => Console.WriteLine("[Error] " + message);
    }

    public readonly struct Option<T> where T : class
    {
        public static readonly Option<T> None = default;
        public T? ValueOrNull { get; }

        private Option(T? value) => ValueOrNull = value;

        public static implicit operator Option<T>(T? value) => new(value);
    }

    public readonly record struct Percent(int Value);

    public static class PercentExtensions
    {
        public static Percent Percent(this int value) => new(value);
    }

    public readonly record struct Fix32(float Value);

    public static class NumberExtensions
    {
        public static Fix32 ToFix32(this float value) => new(value);
        public static Core.Quantity Quantity(this int value) => new(value);
    }

    public interface IAction<T>
    {
        void Invoke(T value);
    }

    public enum RegistrationMode { AsEverything }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GlobalDependencyAttribute : Attribute
    {
        public GlobalDependencyAttribute(RegistrationMode mode, bool onlyInDebug, bool onlyInDevOnly) { }
    }

    public readonly struct VersionSlim { }

    /// <summary>
    /// Collects instances and classes; a class is found by its own type, and by its interfaces
    /// once AsAllInterfaces was asked for.
    /// </summary>
    public sealed class DependencyResolverBuilder
    {
        internal readonly List<object> m_instances = new();
        internal readonly Dictionary<Type, Type> m_types = new();

        public void RegisterInstance(object instance) => m_instances.Add(instance);

        public Registration RegisterDependency<T>() where T : class
        {
            m_types[typeof(T)] = typeof(T);
            return new Registration(this, typeof(T));
        }

        public DependencyResolver BuildResolver() => new(this);

        public sealed class Registration
        {
            private readonly DependencyResolverBuilder m_builder;
            private readonly Type m_type;

            internal Registration(DependencyResolverBuilder builder, Type type)
            {
                m_builder = builder;
                m_type = type;
            }

            public void AsAllInterfaces()
            {
                foreach (Type type in m_type.GetInterfaces())
                    m_builder.m_types[type] = m_type;
            }
        }
    }

    /// <summary>
    /// Builds each registered class once, through its public constructor, from what else is
    /// registered.
    /// </summary>
    public sealed class DependencyResolver
    {
        private readonly DependencyResolverBuilder m_builder;
        private readonly Dictionary<Type, object> m_built = new();

        internal DependencyResolver(DependencyResolverBuilder builder) => m_builder = builder;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        private object Resolve(Type type)
        {
            object? instance = m_builder.m_instances.FirstOrDefault(type.IsInstanceOfType);
            if (instance != null)
                return instance;
            if (!m_builder.m_types.TryGetValue(type, out Type? impl))
                throw new InvalidOperationException($"Nothing is registered as {type}.");
            if (!m_built.TryGetValue(impl, out instance))
            {
                ConstructorInfo ctor = impl.GetConstructors().Single();
                instance = ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
                m_built[impl] = instance;
            }
            return instance;
        }
    }
}

namespace Mafi.Collections
{
    public class Dict<TKey, TValue> : Dictionary<TKey, TValue> where TKey : notnull { }
}

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Prints to standard output with a [Warning] prefix, whereas Unity's Debug.LogWarning
        /// writes to the Unity log.
        /// </summary>
        public static void LogWarning(string message) => Console.WriteLine("[Warning] " + message);
    }
}

namespace Mafi.Localization
{
    public sealed record LangInfo(string CultureInfoId);

    public static class LocalizationManager
    {
        /// <summary>The process's UI culture, so LANG picks it.</summary>
        public static LangInfo CurrentLangInfo => new(CultureInfo.CurrentUICulture.Name);
    }

    public readonly record struct LocStrFormatted(string Value)
    {
        public override string ToString() => Value;
    }

    public static class LocExtensions
    {
        public static LocStrFormatted AsLoc(this string text) => new(text);
    }
}

namespace Mafi.Serialization
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GenerateSerializerAttribute : Attribute
    {
        public GenerateSerializerAttribute(bool customClassDataSerialization, string? customName, int version) { }
    }

    /// <summary>Writes to bytes: a class starts with a marker, its data follows.</summary>
    public sealed class BlobWriter
    {
        private readonly MemoryStream m_stream = new();
        private readonly BinaryWriter m_writer;

        public BlobWriter() => m_writer = new BinaryWriter(m_stream);

        public byte[] ToArray() => m_stream.ToArray();

        public bool TryStartClassSerialization<T>(T? value) where T : class
        {
            m_writer.Write(value != null);
            return value != null;
        }

        public void EnqueueDataSerialization(object value, Action<object, BlobWriter> action) => action(value, this);

        public void WriteInt(int value) => m_writer.Write(value);

        public void WriteString(string value) => m_writer.Write(value);
    }

    public sealed class BlobReader
    {
        private readonly BinaryReader m_reader;

        public BlobReader(byte[] data) => m_reader = new BinaryReader(new MemoryStream(data));

        /// <summary>The object is made without a constructor; its data sets its fields.</summary>
        public bool TryStartClassDeserialization<T>(out T value) where T : class
        {
            value = m_reader.ReadBoolean() ? (T)RuntimeHelpers.GetUninitializedObject(typeof(T)) : null!;
            return value != null;
        }

        public void EnqueueDataDeserialization(object value, Action<object, BlobReader> action) => action(value, this);

        public int ReadInt() => m_reader.ReadInt32();

        public string ReadString() => m_reader.ReadString();

        public void SetField<T>(T obj, string fieldName, object value) =>
            typeof(T).GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(obj, value);
    }
}
