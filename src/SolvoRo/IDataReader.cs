/*
 * Declares the serializer's contracts. Formatters write an object to an IDataWriter and read it
 * back from an IDataReader, either per type or through the object itself. Locators hand out a
 * formatter for a type at a chosen step. Resolvers swap objects for external integer indices or
 * GUIDs.
 */
using System;

namespace SolvoRo
{
    public interface IFormatter
    {
        Type SerializedType { get; }

        void Serialize(object value, IDataWriter writer);

        object Deserialize(IDataReader reader);
    }

    public interface IFormatter<T> : IFormatter
    {
        void Serialize(T value, IDataWriter writer);

        T Deserialize(IDataReader reader);
    }

    public interface ISelfFormatter
    {
        void Serialize(IDataWriter writer);

        void Deserialize(IDataReader reader);
    }

    public interface IFormatterLocator
    {
        bool TryGetFormatter(Type type, FormatterLocationStep step, ISerializationPolicy policy, out IFormatter formatter);
    }

    public interface IExternalIndexReferenceResolver
    {
        bool TryResolveReference(int index, out object value);

        bool CanReference(object value, out int index);
    }

    public interface IExternalGuidReferenceResolver
    {
        /// <summary>
        /// This property has the resolver's own interface type and is settable, so one resolver can
        /// point to another and form a chain.
        /// </summary>
        IExternalGuidReferenceResolver NextResolver { get; set; }

        bool TryResolveReference(Guid guid, out object value);

        bool CanReference(object value, out Guid guid);
    }

    public enum FormatterLocationStep
    {
        BeforeRegisteredFormatters,
        AfterRegisteredFormatters
    }

    public interface IAskIfCanFormatTypes
    {
        bool CanFormatType(Type type);
    }
}
