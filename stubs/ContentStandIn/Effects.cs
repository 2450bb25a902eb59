// Renderer stand-in for the game's missing effects (FX/TheShader, FX/PointLight, FX/DepthWater), part of the content
// stand-in that writes placeholder art: MGFX version 10 for OpenGL holding small GLSL shaders with every technique and
// parameter the draw code sets. Meshes are drawn flat-lit in their instance colour; point lights add a little light
// near lit surfaces; water is a flat blue. Uniforms follow MonoGame's GL conventions: vec4 arrays `vs_uniforms_vec4` /
// `ps_uniforms_vec4` backed by one constant buffer per shader, `posFixup` in the vertex shader, samplers `ps_s<n>`,
// attributes `vs_v<n>` bound by vertex element usage and index.
using System.Text;

static class Effects
{
    // Uniforms, Samplers and Attributes are space-separated names; attributes are VertexElementUsage + index.
    record Shader(bool Vertex, string Uniforms, string Samplers, string Attributes, string Body);

    // Params: name:kind (m = Matrix, 4/3 = Vector4/3, f = float, t = Texture2D). Techniques: name:vertexShader:pixelShader.
    record Spec(string Params, string Varyings, Shader[] Shaders, string Techniques);

    const string Instance = "BlendWeight0 BlendWeight1 BlendWeight2 BlendWeight3";
    const string World = "mat4(BlendWeight0, BlendWeight1, BlendWeight2, BlendWeight3) * vec4(Position0.xyz, 1.0)";

    static readonly Dictionary<string, Spec> Specs = new()
    {
        ["FX/TheShader"] = new(
            "CViewProj:m LViewProj:m LightDirection:3 LightColor:4 AmbientColor:4 Albedo:t ShadowMap:t LightTexture:t",
            "varying vec4 vUV;\nvarying vec4 vNormal;\nvarying vec4 vColor;\nvarying vec4 vEmissive;\nvarying vec4 vScreen;\n",
            [
                new(true, "CViewProj", "", $"Position0 Normal0 TextureCoordinate0 {Instance} Color0 Color1 Color2", $$"""
                    void main() {
                        gl_Position = ({{World}}) * CViewProj;
                        vScreen = gl_Position;
                        vNormal = mat4(BlendWeight0, BlendWeight1, BlendWeight2, BlendWeight3) * vec4(Normal0.xyz, 0.0);
                        vUV = TextureCoordinate0;
                        vColor = Color0;
                        vEmissive = vec4(Color1.rgb, Color2.x);
                        fixup();
                    }
                    """),
                new(false, "LightDirection LightColor AmbientColor", "Albedo LightTexture", "", """
                    void main() {
                        vec4 c = vColor * texture2D(Albedo, vUV.xy);
                        float ndl = max(dot(normalize(vNormal.xyz), -normalize(LightDirection.xyz)), 0.0);
                        vec3 points = texture2D(LightTexture, vScreen.xy / vScreen.w * vec2(0.5, -0.5) + 0.5).rgb;
                        vec3 lit = c.rgb * (AmbientColor.rgb + LightColor.rgb * ndl + points);
                        gl_FragColor = vec4(mix(lit, c.rgb, vEmissive.w) + vEmissive.rgb, c.a);
                    }
                    """),
                new(true, "CViewProj", "", $"Position0 {Instance}", $$"""
                    void main() {
                        gl_Position = ({{World}}) * CViewProj;
                        vScreen = gl_Position;
                        fixup();
                    }
                    """),
                new(false, "", "", "", """
                    void main() {
                        gl_FragColor = vec4(vScreen.z / vScreen.w, 0.0, 0.0, 1.0);
                    }
                    """),
            ],
            "Shaded:0:1 Depth:2:3 Shadow:2:3"),

        ["FX/PointLight"] = new(
            "InvCViewProj:m CViewProj:m DepthTexture:t Albedo:t",
            "varying vec4 vScreen;\nvarying vec4 vLight;\nvarying vec4 vCenter;\n",
            [
                new(true, "CViewProj", "", $"Position0 {Instance} Color0 Color1 Color2", $$"""
                    void main() {
                        gl_Position = ({{World}}) * CViewProj;
                        vScreen = gl_Position;
                        vLight = vec4(Color0.rgb * Color1.x, max(Color2.x, 0.001));
                        vCenter = BlendWeight3;
                        fixup();
                    }
                    """),
                new(false, "InvCViewProj", "DepthTexture", "", """
                    void main() {
                        vec2 ndc = vScreen.xy / vScreen.w;
                        float depth = texture2D(DepthTexture, ndc * vec2(0.5, -0.5) + 0.5).r;
                        vec4 p = vec4(ndc, depth, 1.0) * InvCViewProj;
                        float a = clamp(1.0 - length(p.xyz / p.w - vCenter.xyz) / vLight.w, 0.0, 1.0);
                        gl_FragColor = vec4(vLight.rgb * a * a, 1.0);
                    }
                    """),
            ],
            "PointLight:0:1"),

        ["FX/DepthWater"] = new(
            "LightDirection:3 Time:f CViewProj:m InvCViewProj:m Color:4 CameraPosition:3 DepthTexture:t LightColor:4 AmbientColor:4",
            "",
            [
                new(true, "CViewProj", "", "Position0", """
                    void main() {
                        gl_Position = vec4(Position0.xyz, 1.0) * CViewProj;
                        fixup();
                    }
                    """),
                new(false, "LightDirection Color LightColor AmbientColor", "", "", """
                    void main() {
                        float ndl = max(-normalize(LightDirection.xyz).y, 0.0);
                        gl_FragColor = vec4(Color.rgb * (AmbientColor.rgb + LightColor.rgb * ndl), 0.8);
                    }
                    """),
            ],
            "Water:0:1"),
    };

    static readonly string[] Usages = ["Position", "Color", "TextureCoordinate", "Normal", "Binormal", "Tangent", "BlendIndices", "BlendWeight"];

    static string[] Words(string s) => s.Split(' ', StringSplitOptions.RemoveEmptyEntries);

    public static byte[] Build(string name)
    {
        var spec = Specs[name];
        var ps = Words(spec.Params).Select(p => p.Split(':')).ToArray();
        int Param(string n) => Array.FindIndex(ps, p => p[0] == n);
        int Registers(string n) => ps[Param(n)][1] == "m" ? 4 : 1;

        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("MGFX"u8);
        w.Write((byte)10);
        w.Write((byte)0);
        w.Write(name.Aggregate(-2128831035, (h, c) => (h ^ c) * 16777619));

        var buffers = spec.Shaders.Where(s => s.Uniforms != "").ToList();
        w.Write(buffers.Count);
        foreach (var s in buffers)
        {
            var uniforms = Words(s.Uniforms);
            w.Write(s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
            w.Write((short)(16 * uniforms.Sum(Registers)));
            w.Write(uniforms.Length);
            int reg = 0;
            foreach (var u in uniforms)
            {
                w.Write(Param(u));
                w.Write((ushort)(16 * reg));
                reg += Registers(u);
            }
        }

        w.Write(spec.Shaders.Length);
        foreach (var s in spec.Shaders)
        {
            var stage = s.Vertex ? "vs" : "ps";
            var glsl = new StringBuilder("#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n");
            int reg = 0;
            foreach (var u in Words(s.Uniforms))
            {
                var at = Enumerable.Range(reg, Registers(u)).Select(r => $"{stage}_uniforms_vec4[{r}]");
                glsl.Append($"#define {u} {(Registers(u) == 4 ? $"mat4({string.Join(", ", at)})" : at.First())}\n");
                reg += Registers(u);
            }
            if (reg > 0) glsl.Append($"uniform vec4 {stage}_uniforms_vec4[{reg}];\n");
            var samplers = Words(s.Samplers);
            for (int i = 0; i < samplers.Length; i++)
                glsl.Append($"uniform sampler2D {stage}_s{i};\n#define {samplers[i]} {stage}_s{i}\n");
            var attributes = Words(s.Attributes);
            for (int i = 0; i < attributes.Length; i++)
                glsl.Append($"attribute vec4 vs_v{i};\n#define {attributes[i]} vs_v{i}\n");
            if (s.Vertex)
                glsl.Append("uniform vec4 posFixup;\nvoid fixup() {\n    gl_Position.y = gl_Position.y * posFixup.y;\n" +
                            "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
            var code = Encoding.ASCII.GetBytes(glsl.Append(spec.Varyings).Append(s.Body).Append('\n').ToString());

            w.Write(s.Vertex);
            w.Write(code.Length);
            w.Write(code);
            w.Write((byte)samplers.Length);
            for (int i = 0; i < samplers.Length; i++)
            {
                w.Write((byte)0);
                w.Write((byte)i);
                w.Write((byte)i);
                w.Write(false);
                w.Write($"{stage}_s{i}");
                w.Write((byte)Param(samplers[i]));
            }
            w.Write((byte)(s.Uniforms == "" ? 0 : 1));
            if (s.Uniforms != "") w.Write((byte)buffers.IndexOf(s));
            w.Write((byte)attributes.Length);
            for (int i = 0; i < attributes.Length; i++)
            {
                var usage = attributes[i].TrimEnd("0123456789".ToCharArray());
                w.Write($"vs_v{i}");
                w.Write((byte)Array.IndexOf(Usages, usage));
                w.Write(byte.Parse(attributes[i][usage.Length..]));
                w.Write((short)0);
            }
        }

        w.Write(ps.Length);
        foreach (var p in ps)
        {
            var (cls, type, rows, columns) = p[1] switch { "m" => (2, 3, 4, 4), "4" => (1, 3, 1, 4), "3" => (1, 3, 1, 3), "f" => (0, 3, 1, 1), _ => (3, 7, 0, 0) };
            w.Write((byte)cls);
            w.Write((byte)type);
            w.Write(p[0]);
            w.Write("");
            w.Write(0);
            w.Write((byte)rows);
            w.Write((byte)columns);
            w.Write(0);
            w.Write(0);
            for (int i = 0; i < rows * columns; i++) w.Write(0f);
        }

        var techniques = Words(spec.Techniques).Select(t => t.Split(':')).ToArray();
        w.Write(techniques.Length);
        foreach (var t in techniques)
        {
            w.Write(t[0]);
            w.Write(0);
            w.Write(1);
            w.Write("P0");
            w.Write(0);
            w.Write(int.Parse(t[1]));
            w.Write(int.Parse(t[2]));
            w.Write(false);
            w.Write(false);
            w.Write(false);
        }
        w.Write("MGFX"u8);
        return ms.ToArray();
    }
}
