using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text.Json;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Models;
using System.Text;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services {

    /// <summary>
    /// That the crypto_bus.exe writes into a shared mamory.
    /// </summary>
    internal class ServiceRegInfo {

        private const int MMF_OBJECT_SIZE = 65536; // 64K Seems to be enough to store two endpoints

        /// <summary>
        /// End points: named pipe, http tcp
        /// </summary>
        public List<ConnectionPointInfo>? connectionPoints { get; set; }

        /// <summary>
        /// That will help is to evolve contract. Currently should always be 1
        /// </summary>
        public int version { get; set; } 

        public ServiceRegInfo() {
            version = 1;
        }

        /// <summary>
        /// Finds the endpoint info by the protocol
        /// </summary>
        public ConnectionPointInfo? GetConnectionPoint(string protocol) {
            return connectionPoints!.Find(
                p => p.Protocol == protocol
            );
        }

        /// <summary>
        /// Deserialize this object from an array of bytes
        /// </summary>
        public static ServiceRegInfo? Deserialize(byte[] dataBytes) {
            string json = Encoding.UTF8.GetString( dataBytes ).TrimEnd( '\0' );
            return JsonSerializer.Deserialize<ServiceRegInfo>( json );
        }

        /// <summary>
        /// Loads the information from the memory mapped object shared by the service.
        /// It will try to find it first in the global session and then in the local one.
        /// </summary>
        public static ServiceRegInfo? Load(string mmfObjectName) {

            // On Windows, a memory-mapped file is a shared resource across sessions
            // We need to try local and global session to find the shared file
            string glbPath = "Global\\" + mmfObjectName;
            string locPath = "Local\\" + mmfObjectName;

            try {
                return _Load(glbPath);
            }
            catch(System.Exception e) when (e is System.IO.FileNotFoundException or System.UnauthorizedAccessException) {
                return _Load(locPath);
            }
        }

        private static ServiceRegInfo? _Load(string mmfObjectFullPath) {

            using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting( mmfObjectFullPath )) {

                using( MemoryMappedViewStream viewStream = mmf.CreateViewStream(0, MMF_OBJECT_SIZE) ) {

                    byte[] dataBytes = new byte[ MMF_OBJECT_SIZE ];
                    viewStream.Read(dataBytes, 0, MMF_OBJECT_SIZE);
                    return Deserialize(dataBytes);
                }
            }
        }

    }
}
