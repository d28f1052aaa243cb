using System.IO;
using System.Runtime.Serialization.Json;

namespace BZRebuildDevLauncher
{
    /// <summary>
    /// Helper methods for serializing a deserializing Data Contract enabled classes to JSON
    /// </summary>
    public static class SerializationExtensions
    {
        /// <summary>
        /// Deserialzes an instance of a type given a stream containing its JSON representation
        /// </summary>
        /// <typeparam name="T">The type to deserialize.</typeparam>
        /// <param name="stream">The stream to load the object from.</param>
        /// <returns>An instance of <typeparamref name="T"/>.</returns>
        public static T LoadJson<T>(Stream stream) where T : class
        {
            // T must be a data contract type; a fresh serializer is built on every call.
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));
            // Reads from the stream's current position; the caller owns the stream and closes it.
            T result = (T)deserializer.ReadObject(stream);
            return result;
        }

        /// <summary>
        /// Serializes an instance of a type to a stream using JSON
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <param name="value">The object to serialize.</param>
        /// <param name="stream">The stream to write to.</param>
        public static void WriteJson<T>(this T value, Stream stream) where T : class
        {
            // Writes at the stream's current position; the caller owns the stream.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            serializer.WriteObject(stream, value);
        }
    }
}
