/*
 * Serializes int arrays for UNet messages. A ushort count comes first, followed by each element as
 * a packed uint. The reader reverses this. A null array is written as count 0 and is read back as
 * an empty array, not null. The two writers have identical bodies.
 */
using JetBrains.Annotations;
using RoR2;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
namespace Unity
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        public GeneratedNetworkCode()
        {
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            // A count of 0 returns the shared empty array, not a new one.
            var count = reader.ReadUInt16();
            if (count == 0)
            {
                return Array.Empty<int>();
            }
            var array = new int[count];
            for (var i = 0; i < array.Length; i++)
            {
                // The int-to-uint-to-int casts round-trip negatives: -1 is written as 4294967295
                // and read back as -1.
                array[i] = (int)reader.ReadPackedUInt32();
            }
            return array;
        }

        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((ushort)0);
                return;
            }
            // The count is 16-bit, so it can record at most 65535 elements.
            ushort count = (ushort)value.Length;
            writer.Write(count);
            for (ushort i = 0; i < value.Length; i++)
            {
                writer.WritePackedUInt32((uint)value[i]);
            }
        }

        public static void WriteArrayInt32(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.Write((ushort)0);
                return;
            }
            ushort count = (ushort)value.Length;
            writer.Write(count);
            for (ushort i = 0; i < value.Length; i++)
            {
                writer.WritePackedUInt32((uint)value[i]);
            }
        }

    }
}
