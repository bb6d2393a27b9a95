// Stand-in for Photon's ExitGames.Client.Photon: only the members the scripts call, plus the value codec for the wire.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class PhotonPeer
    {
        internal static readonly Dictionary<Type, (byte code, SerializeMethod write)> Writers = new Dictionary<Type, (byte, SerializeMethod)>();
        internal static readonly Dictionary<byte, DeserializeMethod> Readers = new Dictionary<byte, DeserializeMethod>();

        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (Writers.ContainsKey(customType) || Readers.ContainsKey(code))
            {
                return false;
            }
            Writers[customType] = (code, serializeMethod);
            Readers[code] = constructor;
            return true;
        }
    }

    public class Protocol
    {
        public static void Serialize(int value, byte[] target, ref int targetOffset)
        {
            target[targetOffset++] = (byte)(value >> 24);
            target[targetOffset++] = (byte)(value >> 16);
            target[targetOffset++] = (byte)(value >> 8);
            target[targetOffset++] = (byte)value;
        }

        public static void Deserialize(out int value, byte[] source, ref int offset)
        {
            value = source[offset] << 24 | source[offset + 1] << 16 | source[offset + 2] << 8 | source[offset + 3];
            offset += 4;
        }
    }

    internal static class Codec
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static byte[] Encode(object value)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            Write(w, value);
            w.Flush();
            return ms.ToArray();
        }

        public static object Decode(byte[] data)
        {
            return Read(new BinaryReader(new MemoryStream(data)));
        }

        static void Write(BinaryWriter w, object value)
        {
            if (value != null && PhotonPeer.Writers.TryGetValue(value.GetType(), out var custom))
            {
                byte[] bytes = custom.write(value);
                w.Write((byte)11);
                w.Write(custom.code);
                w.Write(bytes.Length);
                w.Write(bytes);
                return;
            }
            switch (value)
            {
                case null: w.Write((byte)0); break;
                case bool b: w.Write((byte)1); w.Write(b); break;
                case byte b: w.Write((byte)2); w.Write(b); break;
                case int i: w.Write((byte)3); w.Write(i); break;
                case float f: w.Write((byte)4); w.Write(f); break;
                case string s: w.Write((byte)5); w.Write(s); break;
                case Vector3 v:
                    w.Write((byte)6); w.Write(v.x); w.Write(v.y); w.Write(v.z);
                    break;
                case Quaternion q:
                    w.Write((byte)7); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w);
                    break;
                case Enum e:
                    w.Write((byte)8); w.Write(e.GetType().FullName); w.Write(Convert.ToInt32(e));
                    break;
                case object[] items:
                    w.Write((byte)9);
                    w.Write(items.Length);
                    foreach (object item in items)
                    {
                        Write(w, item);
                    }
                    break;
                case Array array:
                    w.Write((byte)10);
                    w.Write(array.GetType().GetElementType().FullName);
                    w.Write(array.Length);
                    foreach (object item in array)
                    {
                        Write(w, item);
                    }
                    break;
                default:
                    // Types with no case above, such as short, long, double or Hashtable, throw
                    // here unless registered with RegisterType, whereas Photon's own protocol
                    // sends those without any registration.
                    throw new NotSupportedException("Photon cannot send a " + value.GetType().FullName + "; register it with PhotonPeer.RegisterType");
            }
        }

        static object Read(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt32();
                case 4: return r.ReadSingle();
                case 5: return r.ReadString();
                case 6: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 7: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 8: return Enum.ToObject(Resolve(r.ReadString()), r.ReadInt32());
                case 9:
                {
                    var items = new object[r.ReadInt32()];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = Read(r);
                    }
                    return items;
                }
                case 10:
                {
                    Type element = Resolve(r.ReadString());
                    var array = Array.CreateInstance(element, r.ReadInt32());
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(Read(r), i);
                    }
                    return array;
                }
                case 11:
                {
                    byte code = r.ReadByte();
                    byte[] bytes = r.ReadBytes(r.ReadInt32());
                    if (!PhotonPeer.Readers.TryGetValue(code, out var read))
                    {
                        throw new InvalidDataException("Photon received custom type " + code + " that is not registered");
                    }
                    return read(bytes);
                }
                default: throw new InvalidDataException("Photon received an unknown value type");
            }
        }

        static Type Resolve(string name)
        {
            if (types.TryGetValue(name, out Type type))
            {
                return type;
            }
            type = Type.GetType(name);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type ??= assembly.GetType(name);
            }
            if (type == null)
            {
                throw new InvalidDataException("Photon received unknown type " + name);
            }
            return types[name] = type;
        }
    }
}

namespace ExitGames.Client.Photon.StructWrapping
{
    internal static class StructWrapper
    {
    }
}
