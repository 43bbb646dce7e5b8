// Stand-in for glTF2Loader (namespace glTFLoader), which is not served: the glTF 2.0 schema classes
// and members that the plug-in's GltfConverter sets, and a writer of binary glTF (GLB) files. The
// JSON is written with Newtonsoft.Json, with names in camelCase as glTF spells them and no nulls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using glTFLoader.Schema;

namespace glTFLoader
{
    public static class Interface
    {
        /// <summary>
        /// Writes a GLB: a 12-byte header, a JSON chunk padded with spaces and, where there is a
        /// buffer, a BIN chunk padded with zeros, each chunk to 4 bytes.
        /// </summary>
        public static void SaveBinaryModel(Gltf model, byte[] buffer, Stream stream)
        {
            var settings = new JsonSerializerSettings
            {
                // Dictionary keys such as "POSITION" stay as they are.
                ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
                NullValueHandling = NullValueHandling.Ignore
            };
            var json = Pad(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model, settings)), (byte)' ');
            var bin = Pad(buffer ?? new byte[0], 0);
            using var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            writer.Write(0x46546C67); // "glTF"
            writer.Write(2);
            writer.Write(12 + 8 + json.Length + (bin.Length > 0 ? 8 + bin.Length : 0));
            writer.Write(json.Length);
            writer.Write(0x4E4F534A); // "JSON"
            writer.Write(json);
            if (bin.Length == 0)
                return;
            writer.Write(bin.Length);
            writer.Write(0x004E4942); // "BIN"
            writer.Write(bin);
        }

        static byte[] Pad(byte[] bytes, byte padding) =>
            bytes.Concat(Enumerable.Repeat(padding, (4 - bytes.Length % 4) % 4)).ToArray();
    }
}

namespace glTFLoader.Schema
{
    public class Extras { }

    public class Gltf
    {
        public Asset Asset { get; set; }
        public int? Scene { get; set; }
        public Scene[] Scenes { get; set; }
        public Node[] Nodes { get; set; }
        public Mesh[] Meshes { get; set; }
        public Camera[] Cameras { get; set; }
        public Accessor[] Accessors { get; set; }
        public BufferView[] BufferViews { get; set; }
        public Buffer[] Buffers { get; set; }
    }

    public class Asset
    {
        public string Version { get; set; }
    }

    public class Scene
    {
        public int[] Nodes { get; set; }
    }

    public class Node
    {
        public int? Mesh { get; set; }
        public int? Camera { get; set; }
        public float[] Translation { get; set; }
        public float[] Rotation { get; set; }
        public Extras Extras { get; set; }
    }

    public class Mesh
    {
        public MeshPrimitive[] Primitives { get; set; }
    }

    public class MeshPrimitive
    {
        public Dictionary<string, int> Attributes { get; set; }
        public int? Indices { get; set; }
    }

    public class Camera
    {
        public enum TypeEnum { perspective }

        [JsonConverter(typeof(StringEnumConverter))]
        public TypeEnum Type { get; set; }
        public CameraPerspective Perspective { get; set; }
    }

    public class CameraPerspective
    {
        public float Yfov { get; set; }
        public float Znear { get; set; }
    }

    public class Accessor
    {
        public enum ComponentTypeEnum { UNSIGNED_INT = 5125, FLOAT = 5126 }
        public enum TypeEnum { SCALAR, VEC3 }

        public int? BufferView { get; set; }
        public ComponentTypeEnum ComponentType { get; set; }
        public int Count { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public TypeEnum Type { get; set; }
        public float[] Min { get; set; }
        public float[] Max { get; set; }
    }

    public class BufferView
    {
        public enum TargetEnum { ARRAY_BUFFER = 34962, ELEMENT_ARRAY_BUFFER = 34963 }

        public int Buffer { get; set; }
        public int ByteOffset { get; set; }
        public int ByteLength { get; set; }
        public TargetEnum? Target { get; set; }
    }

    public class Buffer
    {
        public int ByteLength { get; set; }
    }
}
