/*
 * Static helpers that write Unity value types, arrays, textures and int lists to a BinaryWriter
 * and read them back from a BinaryReader. Components are written as 4-byte singles in a fixed
 * order. Arrays and lists start with a 32-bit count, and textures start with a byte length
 * followed by PNG data. The stream holds no type markers, so reads must be called in exactly the
 * order the writes were.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public static class FileIO
{

    public static void Write(ref BinaryWriter w, Vector2 v)
    {
        // Writes x then y; ReadVector2 reads them back in the same order.
        w.Write(v.x); w.Write(v.y);
    }
    public static void Write(ref BinaryWriter w, Vector3 v)
    {
        w.Write(v.x); w.Write(v.y); w.Write(v.z);
    }
    public static void Write(ref BinaryWriter w, Vector4 v)
    {
        w.Write(v.x); w.Write(v.y); w.Write(v.z); w.Write(v.w);
    }
    public static void Write(ref BinaryWriter w, Quaternion q)
    {
        // Writes x, y, z, w, matching the order in ReadQuaternion.
        w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w);
    }
    public static void Write(ref BinaryWriter w, Vector2[] v)
    {
        // The count comes first, so an empty array writes only the int 0.
        w.Write(v.Length);
        foreach (Vector2 x in v) Write(ref w, x);
    }
    public static void Write(ref BinaryWriter w, Vector3[] v)
    {
        w.Write(v.Length);
        foreach (Vector3 x in v) Write(ref w, x);
    }
    public static void Write(ref BinaryWriter w, Vector4[] v)
    {
        w.Write(v.Length);
        foreach (Vector4 x in v) Write(ref w, x);
    }
    public static void Write(ref BinaryWriter w, Quaternion[] q)
    {
        w.Write(q.Length);
        foreach (Quaternion x in q) Write(ref w, x);
    }
    public static void Write(ref BinaryWriter w, Rect r)
    {
        // Stored as position and size (x, y, width, height), which is the order ReadRect expects.
        w.Write(r.x); w.Write(r.y); w.Write(r.width); w.Write(r.height);
    }
    public static void Write(ref BinaryWriter w, Texture2D t)
    {
        byte[] d = t.EncodeToPNG();
        // The length prefix lets ReadTexture2D read exactly the PNG bytes and stop.
        w.Write(d.Length);
        w.Write(d);
    }

    public static void Write(ref BinaryWriter w, List<int> v)
    {
        w.Write(v.Count);
        foreach (int x in v) w.Write(x);
    }

    public static Vector2 ReadVector2(ref BinaryReader r)
    {
        return new Vector2() { x = r.ReadSingle(), y = r.ReadSingle() };
    }
    public static Vector3 ReadVector3(ref BinaryReader r)
    {
        return new Vector3() { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle() };
    }
    public static Vector4 ReadVector4(ref BinaryReader r)
    {
        return new Vector4() { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle() };
    }
    public static Quaternion ReadQuaternion(ref BinaryReader r)
    {
        return new Quaternion() { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle() };
    }
    public static Vector2[] ReadVector2Array(ref BinaryReader r)
    {
        // The array size comes from the stream. A negative count throws when the array is created.
        Vector2[] q = new Vector2[r.ReadInt32()];
        for (int i = 0; i < q.Length; i++) q[i] = ReadVector2(ref r);
        return q;
    }
    public static Vector3[] ReadVector3Array(ref BinaryReader r)
    {
        Vector3[] q = new Vector3[r.ReadInt32()];
        for (int i = 0; i < q.Length; i++) q[i] = ReadVector3(ref r);
        return q;
    }
    public static Vector4[] ReadVector4Array(ref BinaryReader r)
    {
        Vector4[] q = new Vector4[r.ReadInt32()];
        for (int i = 0; i < q.Length; i++) q[i] = ReadVector4(ref r);
        return q;
    }
    public static Quaternion[] ReadQuaternionArray(ref BinaryReader r)
    {
        Quaternion[] q = new Quaternion[r.ReadInt32()];
        for (int i = 0; i < q.Length; i++) q[i] = ReadQuaternion(ref r);
        return q;
    }

    public static Rect ReadRect(ref BinaryReader r)
    {
        return new Rect() { x = r.ReadSingle(), y = r.ReadSingle(), width = r.ReadSingle(), height = r.ReadSingle() };
    }

    public static Texture2D ReadTexture2D(ref BinaryReader r)
    {
        // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded PNG.
        Texture2D t = new Texture2D(2, 2);
        int len = r.ReadInt32();
        byte[] d = r.ReadBytes(len);
        t.LoadImage(d);
        return t;
    }

    public static List<int> ReadIntList(ref BinaryReader r)
    {
        List<int> l = new List<int>();
        int l_Length = r.ReadInt32();
        // Reads exactly the stored count of ints, so a count of 0 gives an empty list.
        for (int i = 0; i < l_Length; i++) l.Add(r.ReadInt32());
        return l;
    }

    /// <summary>
    /// Reads everything left in the stream in 4096-byte chunks, stopping when Read returns 0.
    /// </summary>
    public static byte[] ReadAllBytes(this BinaryReader reader)
    {
        const int bufferSize = 4096;
        using (var ms = new MemoryStream())
        {
            byte[] buffer = new byte[bufferSize];
            int count;
            while ((count = reader.Read(buffer, 0, buffer.Length)) != 0)
                ms.Write(buffer, 0, count);
            return ms.ToArray();
        }
    }
}
