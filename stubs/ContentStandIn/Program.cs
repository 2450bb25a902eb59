// Stand-in for the game's missing content: writes placeholder art (blank textures, unit-cube models with an ASCII FBX
// beside them, silent sounds and songs) and a renderer stand-in (Effects.cs) into the game's output Content folder.
// Usage: ContentStandIn <assets.txt> <Content folder>
using System.Globalization;
using System.IO.Compression;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var list = args[0];
foreach (var line in File.ReadLines(list))
{
    if (line.Length == 0 || line[0] == '#') continue;
    var (kind, name) = (line[..line.IndexOf(' ')], line[(line.IndexOf(' ') + 1)..]);
    var path = Path.Combine(args[1], name);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    switch (kind)
    {
        case "texture": File.WriteAllBytes(path + ".png", name.EndsWith("_highlighted") ? Placeholder.HighlightedPng : name.EndsWith("_down") ? Placeholder.DownPng : Placeholder.Png); break;
        case "mesh": Xnb.Model(path + "0"); File.WriteAllText(path + "0.fbx", Placeholder.Fbx); break;
        case "model": Xnb.Model(path); break;
        case "sound": Xnb.Sound(path, 2205); break;
        case "song":
            File.Copy(Path.Combine(Path.GetDirectoryName(list), "silence.ogg"), path + ".ogg", true);
            Xnb.Write(path, ["Song", "Int32"], 0, w => { w.Write(Path.GetFileName(path) + ".ogg"); w.Write7BitEncodedInt(2); w.Write(1000); });
            break;
        case "effect": Xnb.Write(path, ["Effect"], 0, w => { var code = Effects.Build(name); w.Write(code.Length); w.Write(code); }); break;
        default: throw new InvalidDataException(line);
    }
}

static class Xnb
{
    // XNB for DesktopGL, uncompressed: the root object is read by the first reader, and the body writes its data.
    public static void Write(string path, string[] readers, int shared, Action<BinaryWriter> body)
    {
        using var w = new BinaryWriter(File.Create(path + ".xnb"));
        w.Write("XNBd"u8);
        w.Write((byte)5);
        w.Write((byte)0);
        w.Write(0);
        w.Write7BitEncodedInt(readers.Length);
        foreach (var r in readers)
        {
            w.Write($"Microsoft.Xna.Framework.Content.{r}Reader, MonoGame.Framework");
            w.Write(0);
        }
        w.Write7BitEncodedInt(shared);
        w.Write7BitEncodedInt(1);
        body(w);
        w.Seek(6, SeekOrigin.Begin);
        w.Write((int)w.BaseStream.Length);
    }

    static void Floats(BinaryWriter w, params float[] fs)
    {
        foreach (var f in fs) w.Write(f);
    }

    // One bone, one mesh with one part: a unit cube (Position, Normal, TextureCoordinate) with a BasicEffect; the vertex
    // buffer reads its declaration through the VertexDeclaration reader, which must be listed.
    public static void Model(string path) => Write(path, ["Model", "String", "VertexBuffer", "IndexBuffer", "BasicEffect", "VertexDeclaration"], 3, w =>
    {
        w.Write(1u);
        w.Write7BitEncodedInt(2);
        w.Write("Root");
        Floats(w, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        w.Write((byte)0);
        w.Write(0u);
        w.Write(1);
        w.Write7BitEncodedInt(2);
        w.Write("Cube");
        w.Write((byte)1);
        Floats(w, 0, 0, 0, MathF.Sqrt(3) / 2);
        w.Write7BitEncodedInt(0);
        w.Write(1);
        foreach (var i in new[] { 0, 24, 0, 12 }) w.Write(i);
        w.Write7BitEncodedInt(0);
        foreach (var i in new[] { 1, 2, 3 }) w.Write7BitEncodedInt(i);
        w.Write((byte)1);
        w.Write7BitEncodedInt(0);

        w.Write7BitEncodedInt(3);
        w.Write(32);
        w.Write(3);
        foreach (var i in new[] { 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0 }) w.Write(i);
        w.Write(24u);
        var uv = new[] { 0, 0, 1, 0, 1, 1, 0, 1 };
        for (int f = 0; f < 6; f++)
            for (int c = 0; c < 4; c++)
            {
                var (p, n) = Cube.Corner(f, c);
                Floats(w, p[0], p[1], p[2], n[0], n[1], n[2], uv[2 * c], uv[2 * c + 1]);
            }

        w.Write7BitEncodedInt(4);
        w.Write(true);
        w.Write(72);
        for (int f = 0; f < 6; f++)
            foreach (var c in new[] { 0, 3, 2, 0, 2, 1 })
                w.Write((ushort)(4 * f + c));

        w.Write7BitEncodedInt(5);
        w.Write("");
        Floats(w, 1, 1, 1, 0, 0, 0, 0, 0, 0, 16, 1);
        w.Write(false);
    });

    // 16-bit mono PCM silence, looped over its whole length.
    public static void Sound(string path, int samples) => Write(path, ["SoundEffect"], 0, w =>
    {
        w.Write(18);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(22050);
        w.Write(44100);
        w.Write((short)2);
        w.Write((short)16);
        w.Write((short)0);
        w.Write(2 * samples);
        w.Write(new byte[2 * samples]);
        w.Write(0);
        w.Write(samples);
        w.Write(samples * 1000 / 22050);
    });
}

static class Cube
{
    // Corner c (0..3) of face f (0..5) of the unit cube centred at the origin, and the face's outward normal.
    // Face f has the normal ±axis f/2; u, v are the next two axes, swapped on the negative side so that u x v = normal.
    public static (float[] Position, float[] Normal) Corner(int f, int c)
    {
        int a = f / 2, s = f % 2 == 0 ? 1 : -1, u = (a + (s > 0 ? 1 : 2)) % 3, v = (a + (s > 0 ? 2 : 1)) % 3;
        float[] p = new float[3], n = new float[3];
        n[a] = s;
        p[a] = 0.5f * s;
        p[u] = c is 1 or 2 ? 0.5f : -0.5f;
        p[v] = c >= 2 ? 0.5f : -0.5f;
        return (p, n);
    }
}

static class Placeholder
{
    // A blank 16x16 white PNG; a button's hover and pressed states are blank in lighter and darker grey.
    public static readonly byte[] Png = MakePng(16, 16, 255), HighlightedPng = MakePng(16, 16, 200), DownPng = MakePng(16, 16, 140);

    static byte[] MakePng(int width, int height, byte grey)
    {
        var ms = new MemoryStream();
        ms.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        void Chunk(string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            ms.Write(BigEndian((uint)data.Length));
            ms.Write(body);
            ms.Write(BigEndian(Crc(body)));
        }
        Chunk("IHDR", [.. BigEndian((uint)width), .. BigEndian((uint)height), 8, 6, 0, 0, 0]);
        var pixels = new MemoryStream();
        using (var z = new ZLibStream(pixels, CompressionLevel.Optimal))
            for (int y = 0; y < height; y++)
            {
                z.WriteByte(0);
                for (int x = 0; x < width; x++)
                    z.Write([grey, grey, grey, 255]);
            }
        Chunk("IDAT", pixels.ToArray());
        Chunk("IEND", []);
        return ms.ToArray();
    }

    static byte[] BigEndian(uint x) => [(byte)(x >> 24), (byte)(x >> 16), (byte)(x >> 8), (byte)x];

    static uint Crc(byte[] data)
    {
        uint c = 0xFFFFFFFF;
        foreach (var b in data)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        return ~c;
    }

    // The same unit cube as ASCII FBX 7.4: 8 corners (index = x + 2y + 4z), 6 quads whose last index is
    // bitwise-negated, and a light grey diffuse material, for the game's voxelizer.
    public static readonly string Fbx = MakeFbx();

    static string MakeFbx()
    {
        var corners = Enumerable.Range(0, 8).SelectMany(i => new[] { i & 1, (i >> 1) & 1, (i >> 2) & 1 }.Select(b => b - 0.5f));
        var quads = Enumerable.Range(0, 6).SelectMany(f => new[] { 0, 1, 2, 3 }.Select(c =>
        {
            var p = Cube.Corner(f, c).Position;
            int i = (p[0] > 0 ? 1 : 0) + (p[1] > 0 ? 2 : 0) + (p[2] > 0 ? 4 : 0);
            return c == 3 ? ~i : i;
        }));
        return $$"""
            ; FBX 7.4.0 project file
            ; Placeholder art written by the content stand-in (stubs/ContentStandIn): a unit cube.
            FBXHeaderExtension:  {
            	FBXHeaderVersion: 1003
            	FBXVersion: 7400
            }
            Objects:  {
            	Geometry: 1000, "Geometry::Cube", "Mesh" {
            		Vertices: *24 {
            			a: {{string.Join(",", corners)}}
            		}
            		PolygonVertexIndex: *24 {
            			a: {{string.Join(",", quads)}}
            		}
            		GeometryVersion: 124
            	}
            	Model: 2000, "Model::Cube", "Mesh" {
            		Version: 232
            	}
            	Material: 3000, "Material::Placeholder", "" {
            		Version: 102
            		ShadingModel: "lambert"
            		Properties70:  {
            			P: "DiffuseColor", "Color", "", "A",0.8,0.8,0.8
            		}
            	}
            }
            Connections:  {
            	C: "OO",1000,2000
            	C: "OO",3000,2000
            	C: "OO",2000,0
            }

            """;
    }
}
