// Part of the Photon stand-in: the message format between the client side (PhotonNetwork.cs) and
// the stand-in server (stubs/PhotonServer), which both compile this file. A message is an array of
// values; each value is written with a type tag, so that it reads back as the same .NET type.
using System;
using System.Collections;
using System.IO;
#if SERVER
using Hashtable = System.Collections.Generic.Dictionary<object, object>;
#else
using Hashtable = ExitGames.Client.Photon.Hashtable;
#endif

internal static class Wire
{
    public static void Write(BinaryWriter w, object value)
    {
        switch (value)
        {
            case null: w.Write((byte)0); break;
            case string s: w.Write((byte)1); w.Write(s); break;
            case int i: w.Write((byte)2); w.Write(i); break;
            case float f: w.Write((byte)3); w.Write(f); break;
            case bool b: w.Write((byte)4); w.Write(b); break;
            case byte b: w.Write((byte)5); w.Write(b); break;
            case string[] a: w.Write((byte)6); w.Write(a.Length); foreach (string s in a) w.Write(s); break;
            case object[] a: w.Write((byte)7); w.Write(a.Length); foreach (object o in a) Write(w, o); break;
            case IDictionary d:
                w.Write((byte)8);
                w.Write(d.Count);
                foreach (DictionaryEntry e in d) { Write(w, e.Key); Write(w, e.Value); }
                break;
            default: throw new NotSupportedException("Cannot send a " + value.GetType());
        }
    }

    public static object Read(BinaryReader r)
    {
        switch (r.ReadByte())
        {
            case 0: return null;
            case 1: return r.ReadString();
            case 2: return r.ReadInt32();
            case 3: return r.ReadSingle();
            case 4: return r.ReadBoolean();
            case 5: return r.ReadByte();
            case 6: string[] strings = new string[r.ReadInt32()]; for (int i = 0; i < strings.Length; i++) strings[i] = r.ReadString(); return strings;
            case 7: object[] values = new object[r.ReadInt32()]; for (int i = 0; i < values.Length; i++) values[i] = Read(r); return values;
            case 8: Hashtable table = new Hashtable(); for (int n = r.ReadInt32(); n > 0; n--) table[Read(r)] = Read(r); return table;
            default: throw new InvalidDataException("Unknown type tag");
        }
    }

    public static void Send(BinaryWriter w, params object[] message)
    {
        lock (w) { Write(w, message); w.Flush(); }
    }
}
