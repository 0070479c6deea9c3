using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using VisuPress.Logging;

namespace VisuPress.Serializing
{
    /// <summary>
    /// Saves and loads data contracts as XML (<see cref="DataContractSerializer"/>) or JSON (<see cref="DataContractJsonSerializer"/>).
    /// </summary>
    public static class CustomSerializer
    {
        #region Methods

        /// <summary>
        /// Saves the data contract to a file.
        /// </summary>
        /// <param name="data">The data to save.</param>
        /// <param name="filePath">The file to write (overwritten).</param>
        /// <param name="encrypt">Not supported: must be false.</param>
        /// <param name="compress">Whether the file is gzip-compressed.</param>
        /// <param name="useXml">XML when true, otherwise JSON.</param>
        /// <returns>true if the file was written, otherwise false.</returns>
        public static async Task<bool> SaveToFile<T>(T data, string filePath, bool encrypt, bool compress, bool useXml)
        {
            CheckNotEncrypted(encrypt);
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    WriteObject(data, memoryStream, useXml, false);
                    using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    using (Stream target = compress ? new GZipStream(fileStream, CompressionMode.Compress) : (Stream)fileStream)
                    {
                        memoryStream.Position = 0;
                        await memoryStream.CopyToAsync(target);
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"{nameof(SaveToFile)}({filePath}) failed!", exception);
            }
            return false;
        }

        /// <summary>
        /// Loads a data contract from a file.
        /// </summary>
        /// <param name="filePath">The file to read.</param>
        /// <param name="encrypt">Not supported: must be false.</param>
        /// <param name="compress">Whether the file is gzip-compressed.</param>
        /// <param name="useXml">XML when true, otherwise JSON.</param>
        /// <returns>The loaded data, or null (default) if the file is missing or cannot be read.</returns>
        public static async Task<T> LoadFromFile<T>(string filePath, bool encrypt, bool compress, bool useXml)
        {
            CheckNotEncrypted(encrypt);
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    using (Stream source = compress ? new GZipStream(fileStream, CompressionMode.Decompress) : (Stream)fileStream)
                    {
                        await source.CopyToAsync(memoryStream);
                    }
                    memoryStream.Position = 0;
                    return ReadObject<T>(memoryStream, useXml);
                }
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"{nameof(LoadFromFile)}({filePath}) failed!", exception);
            }
            return default(T);
        }

        /// <summary>
        /// Serializes the data contract to a JSON string.
        /// </summary>
        /// <param name="data">The data to serialize.</param>
        /// <param name="indent">Whether the JSON is indented.</param>
        /// <returns>The JSON, or null on failure.</returns>
        public static async Task<string> SerializeJson<T>(T data, bool indent)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    WriteObject(data, memoryStream, false, indent);
                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"{nameof(SerializeJson)}(...) failed!", exception);
            }
            return null;
        }

        /// <summary>
        /// Deserializes a data contract from a JSON string.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <param name="indent">Whether the JSON was written indented (reading accepts both).</param>
        /// <returns>The data, or null (default) on failure.</returns>
        public static async Task<T> DeserializeJson<T>(string json, bool indent)
        {
            try
            {
                using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return ReadObject<T>(memoryStream, false);
                }
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"{nameof(DeserializeJson)}(...) failed!", exception);
            }
            return default(T);
        }

        private static void CheckNotEncrypted(bool encrypt)
        {
            if (encrypt)
            {
                throw new NotSupportedException("Encrypted serialization is not supported.");
            }
        }

        private static DataContractJsonSerializer CreateJsonSerializer<T>()
        {
            // Dates as round-trip ("O") strings: no loss of ticks or kind on the way to the web API and back.
            return new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings { DateTimeFormat = new DateTimeFormat("O") });
        }

        private static void WriteObject<T>(T data, Stream stream, bool useXml, bool indent)
        {
            if (useXml)
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, data);
            }
            else
            {
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false, indent))
                {
                    CreateJsonSerializer<T>().WriteObject(writer, data);
                }
            }
        }

        private static T ReadObject<T>(Stream stream, bool useXml)
        {
            if (useXml)
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
            return (T)CreateJsonSerializer<T>().ReadObject(stream);
        }

        #endregion Methods
    }
}
