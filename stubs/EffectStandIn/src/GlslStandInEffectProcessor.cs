// Stand-in for MonoGame's effect compiler (EffectProcessor / mgfxc), which compiles HLSL only through
// DirectX under Wine. Reads a plain .fx (no #include or macros: globals, textures, samplers, structs,
// functions, techniques) and writes an MGFX v11 OpenGL effect. The shaders are the .fx functions turned
// into GLSL 1.10 by renaming (floatN -> vecN, lerp -> mix, tex2D -> texture2D, globals -> uniform registers)
// plus a generated main() that maps semantics to attributes and varyings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace EffectStandIn
{
    [ContentProcessor(DisplayName = "Effect - GLSL Stand-in")]
    public class GlslStandInEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        // Accepted like EffectProcessor's; the stand-in compiles the same way in every mode.
        public virtual EffectProcessorDebugMode DebugMode { get; set; }
        /// <summary>
        /// Stored but never read here, unlike MonoGame's EffectProcessor, which hands these
        /// definitions to the shader preprocessor.
        /// </summary>
        public virtual string Defines { get; set; }

        class Param { public string Name, Semantic; public EffectParameterClass Class; public EffectParameterType Type; public int Rows, Cols, Register; public float[] Data; }
        class Sampler { public string Name, Texture; public bool Cube, HasState; public byte U, V, W, Filter; }
        class Func { public string Ret, Name, Args, RetSemantic, Body; }
        class Pass { public string Name, Vs, Ps; public Dictionary<string, string> States = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }

        string file;
        List<Param> parameters = new List<Param>();
        List<Sampler> samplers = new List<Sampler>();
        Dictionary<string, List<string[]>> structs = new Dictionary<string, List<string[]>>();
        List<Func> funcs = new List<Func>();
        StringBuilder structText = new StringBuilder(), staticText = new StringBuilder();
        List<KeyValuePair<string, List<Pass>>> techniques = new List<KeyValuePair<string, List<Pass>>>();
        List<string[]> shaders = new List<string[]>(); // stage, entry
        int registers;

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            file = Path.GetFileName(input.Identity.SourceFilename);
            try
            {
                Parse(input.EffectCode);
                return new CompiledEffectContent(Write());
            }
            catch (Exception e) when (!(e is InvalidContentException))
            {
                throw new InvalidContentException(e.Message, input.Identity, e);
            }
        }

        void Parse(string code)
        {
            // Only comments are stripped and no preprocessor runs, so #include, #define and #if
            // lines are never expanded, whereas MonoGame's EffectProcessor preprocesses the source
            // before compiling it.
            code = Regex.Replace(code, @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
            code = Regex.Replace(code, @"((?:technique\w*|pass)\s+\w*)\s*<[^>]*>", "$1");
            int depth = 0, start = 0;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if (c == '{') depth++;
                else if (c == '}' && --depth == 0)
                {
                    int j = i + 1;
                    while (j < code.Length && char.IsWhiteSpace(code[j])) j++;
                    if (j < code.Length && code[j] == ';') i = j;
                    Item(code.Substring(start, i + 1 - start).Trim());
                    start = i + 1;
                }
                else if (c == ';' && depth == 0)
                {
                    Item(code.Substring(start, i + 1 - start).Trim());
                    start = i + 1;
                }
            }
            foreach (var s in samplers.Where(s => s.Texture == null))
            {
                s.Texture = s.Name;
                parameters.Add(new Param { Name = s.Name, Semantic = "", Class = EffectParameterClass.Object, Type = s.Cube ? EffectParameterType.TextureCube : EffectParameterType.Texture2D });
            }
        }

        void Item(string item)
        {
            Match m;
            if (item.Length == 0 || item == ";") return;
            if ((m = Regex.Match(item, @"^technique\w*\s+(\w+)\s*\{(.*)\}", RegexOptions.Singleline)).Success)
            {
                var passes = new List<Pass>();
                foreach (Match p in Regex.Matches(m.Groups[2].Value, @"pass\s*(\w*)\s*\{([^}]*)\}"))
                {
                    var pass = new Pass { Name = p.Groups[1].Value };
                    foreach (Match s in Regex.Matches(p.Groups[2].Value, @"(\w+)\s*=\s*([^;]+);"))
                    {
                        var shader = Regex.Match(s.Groups[2].Value, @"compile\s+\w+\s+(\w+)\s*\(\s*\)");
                        if (s.Groups[1].Value.Equals("VertexShader", StringComparison.OrdinalIgnoreCase)) pass.Vs = ShaderIndex("vs", shader.Groups[1].Value);
                        else if (s.Groups[1].Value.Equals("PixelShader", StringComparison.OrdinalIgnoreCase)) pass.Ps = ShaderIndex("ps", shader.Groups[1].Value);
                        else pass.States[s.Groups[1].Value] = s.Groups[2].Value.Trim();
                    }
                    passes.Add(pass);
                }
                techniques.Add(new KeyValuePair<string, List<Pass>>(m.Groups[1].Value, passes));
            }
            else if ((m = Regex.Match(item, @"^struct\s+(\w+)\s*\{(.*)\}", RegexOptions.Singleline)).Success)
            {
                structs[m.Groups[1].Value] = Regex.Matches(m.Groups[2].Value, @"(\w+)\s+(\w+)\s*(?::\s*(\w+))?\s*;")
                    .Select(x => new[] { x.Groups[1].Value, x.Groups[2].Value, x.Groups[3].Value.ToUpperInvariant() }).ToList();
                structText.AppendLine(Glsl(Regex.Replace(item, @"\s*:\s*\w+\s*;", ";")));
            }
            else if ((m = Regex.Match(item, @"^(sampler\w*|SamplerState)\s+(\w+)", RegexOptions.IgnoreCase)).Success)
            {
                var s = new Sampler { Name = m.Groups[2].Value, Cube = m.Groups[1].Value.ToLowerInvariant() == "samplercube" };
                var t = Regex.Match(item, @"texture\s*=\s*[<(]?\s*(\w+)", RegexOptions.IgnoreCase);
                if (t.Success) s.Texture = t.Groups[1].Value;
                s.HasState = Regex.IsMatch(item, @"\b(Address[UVW]|\w*Filter)\s*=", RegexOptions.IgnoreCase);
                s.U = Address(item, "U"); s.V = Address(item, "V"); s.W = Address(item, "W");
                string min = State(item, "MinFilter") ?? State(item, "Filter") ?? "Linear", mip = State(item, "MipFilter") ?? "Point";
                bool point = min.StartsWith("Point", StringComparison.OrdinalIgnoreCase), mipLinear = mip.Equals("Linear", StringComparison.OrdinalIgnoreCase);
                s.Filter = (byte)(min.StartsWith("Aniso", StringComparison.OrdinalIgnoreCase) ? TextureFilter.Anisotropic
                    : point ? (mipLinear ? TextureFilter.PointMipLinear : TextureFilter.Point) : (mipLinear ? TextureFilter.Linear : TextureFilter.LinearMipPoint));
                samplers.Add(s);
            }
            else if ((m = Regex.Match(item, @"^(texture(1D|2D|3D|Cube)?)\s+(\w+)", RegexOptions.IgnoreCase)).Success)
            {
                var kind = m.Groups[2].Value.ToUpperInvariant();
                parameters.Add(new Param
                {
                    Name = m.Groups[3].Value, Semantic = "", Class = EffectParameterClass.Object,
                    Type = kind == "" ? EffectParameterType.Texture : kind == "1D" ? EffectParameterType.Texture1D : kind == "2D" ? EffectParameterType.Texture2D : kind == "3D" ? EffectParameterType.Texture3D : EffectParameterType.TextureCube
                });
            }
            else if ((m = Regex.Match(item, @"^(\w+)\s+(\w+)\s*\(([^)]*)\)\s*(?::\s*(\w+))?\s*\{(.*)\}$", RegexOptions.Singleline)).Success)
            {
                funcs.Add(new Func { Ret = m.Groups[1].Value, Name = m.Groups[2].Value, Args = m.Groups[3].Value, RetSemantic = m.Groups[4].Value.ToUpperInvariant(), Body = m.Groups[5].Value });
            }
            else if (item.StartsWith("static "))
            {
                staticText.AppendLine(Glsl(item.Substring(7)));
            }
            else if ((m = Regex.Match(item, @"^(?:(?:uniform|extern|shared|const)\s+)*(\w+)\s+(\w+)\s*(?::\s*(\w+))?\s*(?:=\s*(.*))?;$", RegexOptions.Singleline)).Success)
            {
                var p = new Param { Name = m.Groups[2].Value, Semantic = m.Groups[3].Value, Register = registers };
                var t = Regex.Match(m.Groups[1].Value.Replace("matrix", "float4x4").Replace("vector", "float4"), @"^(float|half|double|int|bool)([1-4])?(?:x([1-4]))?$");
                if (!t.Success) throw new InvalidOperationException("Unsupported global: " + item);
                p.Type = t.Groups[1].Value == "bool" ? EffectParameterType.Bool : t.Groups[1].Value == "int" ? EffectParameterType.Int32 : EffectParameterType.Single;
                p.Class = t.Groups[3].Success ? EffectParameterClass.Matrix : t.Groups[2].Success ? EffectParameterClass.Vector : EffectParameterClass.Scalar;
                p.Rows = t.Groups[3].Success ? int.Parse(t.Groups[2].Value) : 1;
                p.Cols = t.Groups[3].Success ? int.Parse(t.Groups[3].Value) : t.Groups[2].Success ? int.Parse(t.Groups[2].Value) : 1;
                // Matrix globals must be 4x4 here, while MonoGame's effect compiler also accepts
                // other sizes such as float3x3.
                if (p.Class == EffectParameterClass.Matrix && (p.Rows != 4 || p.Cols != 4)) throw new InvalidOperationException("Only 4x4 matrices are supported: " + item);
                p.Data = new float[p.Rows * p.Cols];
                var init = Regex.Matches(m.Groups[4].Value, @"(?<![\w.])-?(\d+\.?\d*|\.\d+)(e[+-]?\d+)?|\btrue\b", RegexOptions.IgnoreCase);
                for (int i = 0; i < init.Count && i < p.Data.Length; i++)
                    p.Data[i] = init[i].Value == "true" ? 1 : float.Parse(init[i].Value, CultureInfo.InvariantCulture);
                registers += p.Class == EffectParameterClass.Matrix ? 4 : 1;
                parameters.Add(p);
            }
            else throw new InvalidOperationException("Cannot read: " + item);
        }

        static string State(string block, string name)
        {
            var m = Regex.Match(block, @"\b" + name + @"\s*=\s*(\w+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        static byte Address(string block, string axis)
        {
            var v = State(block, "Address" + axis) ?? "Wrap";
            return (byte)(v.StartsWith("Clamp", StringComparison.OrdinalIgnoreCase) ? TextureAddressMode.Clamp : v.StartsWith("Mirror", StringComparison.OrdinalIgnoreCase) ? TextureAddressMode.Mirror
                : v.StartsWith("Border", StringComparison.OrdinalIgnoreCase) ? TextureAddressMode.Border : TextureAddressMode.Wrap);
        }

        string ShaderIndex(string stage, string entry)
        {
            if (shaders.FindIndex(s => s[0] == stage && s[1] == entry) < 0) shaders.Add(new[] { stage, entry });
            return entry;
        }

        // HLSL text -> GLSL 1.10 text: types, intrinsics, float literals.
        static string Glsl(string t)
        {
            t = Regex.Replace(t, @"\b(?:float|half|double)([2-4])x\1\b", "mat$1");
            t = Regex.Replace(t, @"\bmatrix\b", "mat4");
            t = Regex.Replace(t, @"\b(?:float|half|double)([2-4])\b", "vec$1");
            t = Regex.Replace(t, @"\b(?:half|double)\b", "float");
            t = Regex.Replace(t, @"\bint([2-4])\b", "ivec$1");
            t = Regex.Replace(t, @"\bbool([2-4])\b", "bvec$1");
            // Only these seven intrinsics are renamed, and any other HLSL-only call is copied into
            // the GLSL as written, whereas MonoGame's compiler translates the whole HLSL source
            // into GLSL.
            t = Regex.Replace(t, @"\b(lerp|frac|tex2D|texCUBE|rsqrt|fmod|atan2)\b", m => Intrinsics[m.Value]);
            t = Regex.Replace(t, @"\b(input|output|sample|filter)\b", "$1_");
            return Regex.Replace(t, @"(?<![\w.\[])(\d+\.?\d*(?:[eE][+-]?\d+)?|\.\d+(?:[eE][+-]?\d+)?)[fFhH]?(?![\w.])",
                m => m.Groups[1].Value.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 ? m.Groups[1].Value + ".0" : m.Groups[1].Value);
        }

        static readonly Dictionary<string, string> Intrinsics = new Dictionary<string, string>
        {
            { "lerp", "mix" }, { "frac", "fract" }, { "tex2D", "texture2D" }, { "texCUBE", "textureCube" },
            { "rsqrt", "inversesqrt" }, { "fmod", "mod" }, { "atan2", "atan" },
        };

        static string Type(string hlsl) => Glsl(hlsl).Trim();

        static string Varying(string semantic)
        {
            var m = Regex.Match(semantic, @"^(COLOR|TEXCOORD)(\d*)$");
            if (!m.Success) throw new InvalidOperationException("Unsupported varying semantic: " + semantic);
            int n = m.Groups[2].Value == "" ? 0 : int.Parse(m.Groups[2].Value);
            return m.Groups[1].Value == "COLOR" ? (n == 0 ? "vFrontColor" : "vFrontSecondaryColor") : "vTexCoord" + n;
        }

        static string Narrow(string v, string type) =>
            type == "float" ? v + ".x" : type == "vec2" ? v + ".xy" : type == "vec3" ? v + ".xyz" : v;

        static string Widen(string v, string type) =>
            type == "float" ? "vec4(" + v + ", 0.0, 0.0, 0.0)" : type == "vec2" ? "vec4(" + v + ", 0.0, 0.0)" : type == "vec3" ? "vec4(" + v + ", 0.0)" : v;

        // Builds one shader's GLSL; fills its sampler and attribute lists.
        string Shader(int index, List<Sampler> used, List<Tuple<string, VertexElementUsage, int>> attributes)
        {
            string stage = shaders[index][0], entry = shaders[index][1];
            bool vs = stage == "vs";
            var main = funcs.FirstOrDefault(f => f.Name == entry) ?? throw new InvalidOperationException("No function " + entry);
            var include = new HashSet<Func> { main };
            for (int n = 0; n != include.Count;)
            {
                n = include.Count;
                foreach (var f in funcs.Where(f => include.Any(g => Regex.IsMatch(g.Body, @"\b" + f.Name + @"\s*\(")))) include.Add(f);
            }
            string bodies = string.Join("\n", include.Select(f => f.Body));
            used.AddRange(samplers.Where(s => Regex.IsMatch(bodies, @"\b" + s.Name + @"\b")));
            if (vs && used.Count > 0) throw new InvalidOperationException("Vertex shader textures are not supported: " + entry);

            var g = new StringBuilder();
            g.AppendLine("// " + file + " " + stage + " " + entry + " " + index);
            g.AppendLine("#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif");
            g.AppendLine("#define saturate(x) clamp(x, 0.0, 1.0)\n#define mul(a, b) ((a) * (b))");
            if (!vs) g.AppendLine("void clip(float x) { if (x < 0.0) discard; }\nvoid clip(vec2 x) { if (any(lessThan(x, vec2(0.0)))) discard; }\nvoid clip(vec3 x) { if (any(lessThan(x, vec3(0.0)))) discard; }\nvoid clip(vec4 x) { if (any(lessThan(x, vec4(0.0)))) discard; }");
            string u = stage + "_uniforms_vec4";
            if (registers > 0) g.AppendLine("uniform vec4 " + u + "[" + registers + "];");
            foreach (var p in parameters.Where(p => p.Class != EffectParameterClass.Object))
            {
                string r = u + "[" + p.Register + "]";
                string v = p.Class == EffectParameterClass.Matrix ? "mat4(" + string.Join(", ", Enumerable.Range(p.Register, 4).Select(i => u + "[" + i + "]")) + ")"
                    : p.Class == EffectParameterClass.Vector ? Narrow(r, p.Cols == 4 ? "vec4" : p.Cols == 1 ? "float" : "vec" + p.Cols)
                    : p.Type == EffectParameterType.Bool ? "(" + r + ".x != 0.0)" : p.Type == EffectParameterType.Int32 ? "int(" + r + ".x)" : r + ".x";
                g.AppendLine("#define " + p.Name + " " + v);
            }
            foreach (var s in used) g.AppendLine("uniform " + (s.Cube ? "samplerCube " : "sampler2D ") + s.Name + ";");

            var pre = new StringBuilder();
            var post = new StringBuilder();
            var args = new List<string>();
            var varyings = new HashSet<string>();
            Func<string, string, string> input = (type, semantic) =>
            {
                if (!vs && Regex.IsMatch(semantic, "^(SV_)?POSITION|^VPOS")) return "gl_FragCoord";
                if (!vs) { varyings.Add(Varying(semantic)); return Narrow(Varying(semantic), type); }
                var m = Regex.Match(semantic, @"^(?:SV_)?([A-Z]+?)(\d*)$");
                var usage = (VertexElementUsage)Enum.Parse(typeof(VertexElementUsage), m.Groups[1].Value.Replace("TEXCOORD", "TextureCoordinate").Replace("COLOR", "Color"), true);
                string name = "vs_v" + attributes.Count;
                attributes.Add(Tuple.Create(name, usage, m.Groups[2].Value == "" ? 0 : int.Parse(m.Groups[2].Value)));
                return Narrow(name, type);
            };
            Action<string, string, string> output = (value, type, semantic) =>
            {
                if (vs && Regex.IsMatch(semantic, @"^(SV_)?POSITION0?$")) post.AppendLine("gl_Position = " + value + ";");
                else if (!vs && Regex.IsMatch(semantic, @"^(SV_TARGET|COLOR)0?$")) post.AppendLine("gl_FragColor = " + value + ";");
                else if (vs) { varyings.Add(Varying(semantic)); post.AppendLine(Varying(semantic) + " = " + Widen(value, type) + ";"); }
                else throw new InvalidOperationException("Unsupported pixel output: " + semantic);
            };
            int k = 0;
            foreach (var a in main.Args.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var m = Regex.Match(a.Trim(), @"^(?:(in|out|inout|uniform)\s+)?(\w+)\s+(\w+)\s*(?::\s*(\w+))?$");
                string type = m.Groups[2].Value, local = "a" + k++, semantic = m.Groups[4].Value.ToUpperInvariant();
                bool isOut = m.Groups[1].Value == "out", isStruct = structs.ContainsKey(type);
                pre.AppendLine(Type(type) + " " + local + ";");
                if (isStruct)
                    foreach (var f in structs[type].Where(f => f[2] != ""))
                        if (isOut) output(local + "." + f[1], Type(f[0]), f[2]); else pre.AppendLine(local + "." + f[1] + " = " + input(Type(f[0]), f[2]) + ";");
                else if (isOut) output(local, Type(type), semantic);
                else pre.AppendLine(local + " = " + input(Type(type), semantic) + ";");
                args.Add(local);
            }
            string call = entry + "(" + string.Join(", ", args) + ")";
            if (main.Ret == "void") pre.AppendLine(call + ";");
            else
            {
                pre.AppendLine(Type(main.Ret) + " r = " + call + ";");
                if (structs.ContainsKey(main.Ret))
                    foreach (var f in structs[main.Ret].Where(f => f[2] != "")) output("r." + f[1], Type(f[0]), f[2]);
                else output("r", Type(main.Ret), main.RetSemantic);
            }

            foreach (var a in attributes) g.AppendLine("attribute vec4 " + a.Item1 + ";");
            foreach (var v in varyings) g.AppendLine("varying vec4 " + v + ";");
            if (vs) g.AppendLine("uniform vec4 posFixup;");
            g.Append(structText).Append(staticText);
            foreach (var f in funcs.Where(include.Contains))
                g.AppendLine(Glsl(f.Ret + " " + f.Name + "(" + Regex.Replace(f.Args, @"\s*:\s*\w+", "").Replace("uniform ", "") + ")\n{" + f.Body + "}"));
            g.AppendLine("void main()\n{\n" + Glsl(pre.ToString() + post));
            if (vs) g.AppendLine("gl_Position.y = gl_Position.y * posFixup.y;\ngl_Position.xy += posFixup.zw * gl_Position.ww;\ngl_Position.z = gl_Position.z * 2.0 - gl_Position.w;");
            g.AppendLine("}");
            return g.ToString();
        }

        byte[] Write()
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            var values = parameters.Where(p => p.Class != EffectParameterClass.Object).ToList();
            int cbuffers = registers > 0 ? 2 : 0;
            w.Write(cbuffers);
            foreach (var name in new[] { "vs_uniforms_vec4", "ps_uniforms_vec4" }.Take(cbuffers))
            {
                w.Write(name);
                w.Write((short)(registers * 16));
                w.Write(values.Count);
                foreach (var p in values) { w.Write(parameters.IndexOf(p)); w.Write((ushort)(p.Register * 16)); }
            }
            w.Write(shaders.Count);
            for (int i = 0; i < shaders.Count; i++)
            {
                var used = new List<Sampler>();
                var attributes = new List<Tuple<string, VertexElementUsage, int>>();
                bool vs = shaders[i][0] == "vs";
                var glsl = Encoding.ASCII.GetBytes(Shader(i, used, attributes));
                w.Write(vs);
                w.Write(file);
                w.Write(shaders[i][1]);
                w.Write(glsl.Length);
                w.Write(glsl);
                w.Write((byte)used.Count);
                for (int s = 0; s < used.Count; s++)
                {
                    var sm = used[s];
                    w.Write((byte)(sm.Cube ? 1 : 0)); w.Write((byte)s); w.Write((byte)s);
                    w.Write(sm.HasState);
                    if (sm.HasState)
                    {
                        w.Write(sm.U); w.Write(sm.V); w.Write(sm.W);
                        w.Write(new byte[4]);
                        // MaxAnisotropy is always written as 4, and the maximum mip level and mip
                        // LOD bias as 0, because only the address and filter states are parsed;
                        // MonoGame's compiler takes these values from the sampler block.
                        w.Write(sm.Filter); w.Write(4); w.Write(0); w.Write(0f);
                    }
                    w.Write(sm.Name);
                    int p = parameters.FindIndex(x => x.Name == sm.Texture);
                    if (p < 0) throw new InvalidOperationException("Sampler " + sm.Name + " names unknown texture " + sm.Texture);
                    w.Write((byte)p);
                }
                w.Write((byte)(cbuffers > 0 ? 1 : 0));
                if (cbuffers > 0) w.Write((byte)(vs ? 0 : 1));
                w.Write((byte)attributes.Count);
                foreach (var a in attributes) { w.Write(a.Item1); w.Write((byte)a.Item2); w.Write((byte)a.Item3); w.Write((short)0); }
            }
            w.Write(parameters.Count);
            foreach (var p in parameters)
            {
                w.Write((byte)p.Class); w.Write((byte)p.Type); w.Write(p.Name); w.Write(p.Semantic ?? ""); w.Write(0);
                w.Write((byte)p.Rows); w.Write((byte)p.Cols); w.Write(0); w.Write(0);
                if (p.Data != null) foreach (var f in p.Data) w.Write(f);
            }
            w.Write(techniques.Count);
            foreach (var t in techniques)
            {
                w.Write(t.Key); w.Write(0); w.Write(t.Value.Count);
                foreach (var p in t.Value)
                {
                    w.Write(p.Name); w.Write(0);
                    w.Write(shaders.FindIndex(s => s[0] == "vs" && s[1] == p.Vs));
                    w.Write(shaders.FindIndex(s => s[0] == "ps" && s[1] == p.Ps));
                    WriteStates(w, p.States);
                }
            }
            var bytes = body.ToArray();
            uint h = 2166136261;
            foreach (var b in bytes) h = (h ^ b) * 16777619;
            h += h << 13; h ^= h >> 7; h += h << 3; h ^= h >> 17; h += h << 5;
            var result = new MemoryStream();
            var r = new BinaryWriter(result);
            r.Write(Encoding.ASCII.GetBytes("MGFX")); r.Write((byte)11); r.Write((byte)0); r.Write((int)h);
            r.Write(bytes);
            r.Write(Encoding.ASCII.GetBytes("MGFX"));
            return result.ToArray();
        }

        static bool Flag(string v) => v.Equals("true", StringComparison.OrdinalIgnoreCase) || v == "1";

        static byte BlendValue(string v) => (byte)(Blend)Enum.Parse(typeof(Blend),
            v.Replace("Inv", "Inverse").Replace("Src", "Source").Replace("Dest", "Destination").Replace("Sat", "Saturation"), true);

        // Pass states read: AlphaBlendEnable, SrcBlend, DestBlend, ZEnable, ZWriteEnable, CullMode, FillMode.
        static void WriteStates(BinaryWriter w, Dictionary<string, string> s)
        {
            string v;
            bool blend = s.TryGetValue("AlphaBlendEnable", out v) && Flag(v);
            w.Write(s.ContainsKey("AlphaBlendEnable"));
            if (s.ContainsKey("AlphaBlendEnable"))
            {
                byte src = blend ? BlendValue(s.TryGetValue("SrcBlend", out v) ? v : "SrcAlpha") : (byte)Blend.One;
                byte dst = blend ? BlendValue(s.TryGetValue("DestBlend", out v) ? v : "InvSrcAlpha") : (byte)Blend.Zero;
                // The blend operation is always Add, and the colour and alpha factors are always
                // the same pair, so BlendOp, separate alpha blend states and ColorWriteEnable in a
                // pass have no effect here, unlike MonoGame's compiler, which honours them.
                w.Write((byte)BlendFunction.Add); w.Write(dst); w.Write(src);
                w.Write(new byte[] { 255, 255, 255, 255 });
                w.Write((byte)BlendFunction.Add); w.Write(dst); w.Write(src);
                w.Write(new byte[] { 15, 15, 15, 15 });
                w.Write(-1);
            }
            bool depth = s.ContainsKey("ZEnable") || s.ContainsKey("ZWriteEnable");
            w.Write(depth);
            if (depth)
            {
                // Stencil stays off with Keep operations and Always comparisons, and depth
                // comparison is fixed at LessEqual, so ZFunc and the stencil states of a pass are
                // not applied here as they are by MonoGame's compiler.
                w.Write(new byte[] { (byte)StencilOperation.Keep, (byte)StencilOperation.Keep, (byte)CompareFunction.Always, (byte)StencilOperation.Keep });
                w.Write(!s.TryGetValue("ZEnable", out v) || Flag(v));
                w.Write((byte)CompareFunction.LessEqual);
                w.Write(!s.TryGetValue("ZWriteEnable", out v) || Flag(v));
                w.Write(0); w.Write((byte)StencilOperation.Keep); w.Write(false); w.Write((byte)StencilOperation.Keep); w.Write((byte)CompareFunction.Always);
                w.Write(int.MaxValue); w.Write((byte)StencilOperation.Keep); w.Write(int.MaxValue); w.Write(false);
            }
            bool raster = s.ContainsKey("CullMode") || s.ContainsKey("FillMode");
            w.Write(raster);
            if (raster)
            {
                string cull = s.TryGetValue("CullMode", out v) ? v.ToUpperInvariant() : "CCW";
                w.Write((byte)(cull == "NONE" ? CullMode.None : cull == "CW" ? CullMode.CullClockwiseFace : CullMode.CullCounterClockwiseFace));
                // Depth bias, multisampling, scissor test and slope-scaled bias are written as
                // fixed values, so DepthBias, MultiSampleAntiAlias, ScissorTestEnable and
                // SlopeScaleDepthBias in a pass are ignored here, while MonoGame's compiler reads
                // them.
                w.Write(0f);
                w.Write((byte)(s.TryGetValue("FillMode", out v) && v.ToUpperInvariant() == "WIREFRAME" ? FillMode.WireFrame : FillMode.Solid));
                w.Write(true); w.Write(false); w.Write(0f);
            }
        }
    }
}
