// Stand-in for the SF platform's hashing SDK, which no registry serves; written from its caller.
// Each leaf value of the JSON is hashed with SHA-256 and the hashes are combined in pairs up to one
// root, given as hex. It is not the platform's own algorithm.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace com.sf.bdp.algorithm
{
    public static class GetHashFromJson
    {
        public static string getRootHashFromJson(string json)
        {
            List<byte[]> level = new List<byte[]>();
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                AddLeaves(doc.RootElement, level);
            }
            if (level.Count == 0)
            {
                level.Add(SHA256.HashData(new byte[0]));
            }
            while (level.Count > 1)
            {
                List<byte[]> next = new List<byte[]>();
                for (int i = 0; i < level.Count; i += 2)
                {
                    // An odd hash at the end goes up alone.
                    next.Add(i + 1 < level.Count ? SHA256.HashData([.. level[i], .. level[i + 1]]) : level[i]);
                }
                level = next;
            }
            return Convert.ToHexString(level[0]).ToLowerInvariant();
        }

        private static void AddLeaves(JsonElement element, List<byte[]> leaves)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        AddLeaves(property.Value, leaves);
                    }
                    break;
                case JsonValueKind.Array:
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        AddLeaves(item, leaves);
                    }
                    break;
                default:
                    leaves.Add(SHA256.HashData(Encoding.UTF8.GetBytes(element.GetRawText())));
                    break;
            }
        }
    }
}
