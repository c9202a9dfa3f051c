/*
 * Unpacks the gzip-compressed model and sound resources embedded in the assembly into static
 * arrays, then turns them into a skinned Unity mesh, legacy animation clips, audio clips and HDRP
 * materials. Load runs Parse, which fills the skeleton, the raw mesh arrays and per-clip keyframe
 * data. It then runs BuildMesh and BuildClips, which read those static fields and so must come
 * after Parse. BuildModel creates a bone hierarchy under a given parent, attaches the shared mesh
 * to a SkinnedMeshRenderer, and adds an Animation holding every built clip. Materials builds its
 * set once from the submesh names and caches it, and LoadSounds fills the sound table that Sound
 * picks from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace LethalMoose
{
    public static class MooseAssets
    {
        // skeleton
        public static string[] boneNames;
        /// <summary>
        /// Parent index per bone, negative for a root bone; Parse needs each parent listed before
        /// its children so that bonePaths can be built in one pass.
        /// </summary>
        public static int[] boneParents;
        public static Vector3[] restPos;
        public static Quaternion[] restRot;
        /// <summary>
        /// Slash-joined bone names from a root bone down, e.g. bone c under b under root a gets
        /// a/b/c; clip curves bind to bones by these paths.
        /// </summary>
        public static string[] bonePaths;

        // mesh
        public static Mesh mesh;
        /// <summary>
        /// Submesh names in file order; Materials matches them by substring to choose each
        /// submesh's material.
        /// </summary>
        public static string[] submeshNames;

        public class Track
        {
            /// <summary>
            /// Index into boneNames and bonePaths.
            /// </summary>
            public int bone;
            /// <summary>
            /// One rotation per frame of the owning clip, so its length equals ClipData.frames.
            /// </summary>
            public Quaternion[] rot;
            public Vector3[] pos;   // null when the clip has no positions for this bone
        }

        public class ClipData
        {
            public string name;
            public float fps;
            public int frames;
            public bool loop;
            public List<Track> tracks = new List<Track>();
        }

        /// <summary>
        /// Parsed keyframe data keyed by clip name; a later clip with the same name replaces an
        /// earlier one.
        /// </summary>
        public static Dictionary<string, ClipData> clipData = new Dictionary<string, ClipData>();

        /// <summary>
        /// Built legacy clips keyed by clip name, filled by BuildClips and added to every Animation
        /// that BuildModel makes.
        /// </summary>
        public static Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        /// <summary>
        /// Parse overwrites this with each clip's fps in turn and last with the Jump clip's rate,
        /// which JumpTravelAt uses to turn seconds into frames.
        /// </summary>
        public static float clipFps = 30f;

        // ---------- sounds ----------

        public static Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();

        // sounds.bin is gzip-compressed: decompress it at load.
        public static void LoadSounds()
        {
            byte[] raw;
            using (var gz = new GZipStream(new MemoryStream(Resource("sounds.bin")), CompressionMode.Decompress))
            {
                var ms = new MemoryStream();
                gz.CopyTo(ms);
                raw = ms.ToArray();
            }
            // The decompressed layout is a SNDS tag, a clip count, then for each clip a name, a
            // sample rate, a sample count and that many 16-bit samples.
            var r = new BinaryReader(new MemoryStream(raw));
            if (new string(r.ReadChars(4)) != "SNDS") throw new Exception("LethalMoose: bad sound data");
            int n = (int)r.ReadUInt32();
            for (int i = 0; i < n; i++)
            {
                string name = ReadStr(r);
                int rate = (int)r.ReadUInt32();
                int len = (int)r.ReadUInt32();
                var data = new float[len];
                // Dividing by 32768 maps signed 16-bit samples into [-1, 1), e.g. -32768 becomes
                // -1 and 16384 becomes 0.5.
                for (int j = 0; j < len; j++) data[j] = r.ReadInt16() / 32768f;
                // Builds a mono, non-streamed clip; a repeated name replaces the earlier entry in
                // sounds.
                var clip = AudioClip.Create("moose_" + name, len, 1, rate, false);
                clip.SetData(data, 0);
                sounds[name] = clip;
            }
        }

        // exact name first, else a random variant <prefix><n>
        public static AudioClip Sound(string prefix)
        {
            if (sounds.TryGetValue(prefix, out var exact)) return exact;
            var pool = new List<AudioClip>();
            foreach (var kv in sounds)
                if (kv.Key.StartsWith(prefix) && char.IsDigit(kv.Key[kv.Key.Length - 1])) pool.Add(kv.Value);
            // Integer Random.Range excludes its upper bound, so each variant is equally likely.
            return pool.Count > 0 ? pool[UnityEngine.Random.Range(0, pool.Count)] : null;
        }

        /// <summary>
        /// Per-frame z offset of the Root bone from frame 0 of the Jump clip, set by Parse; it
        /// stays null when there is no Jump clip or the Root bone has no position track in it.
        /// </summary>
        public static float[] jumpTravel;

        // ---------- embedded resources ----------

        public static string[] GetResNames()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceNames();
        }

        public static int BoneIndex(string name)
        {
            // Returns -1 when no bone has that name.
            return Array.IndexOf(boneNames, name);
        }

        public static byte[] Resource(string name)
        {
            var asm = Assembly.GetExecutingAssembly();
            using (var s = asm.GetManifestResourceStream(name))
            {
                // The name must match a manifest resource name exactly; GetResNames lists the
                // available names.
                if (s == null) throw new Exception("LethalMoose: missing embedded resource " + name);
                var ms = new MemoryStream();
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        static string ReadStr(BinaryReader r)
        {
            // Strings are stored as a 16-bit length prefix followed by that many UTF-8 bytes.
            int len = r.ReadUInt16();
            return System.Text.Encoding.UTF8.GetString(r.ReadBytes(len));
        }

        // ---------- parsing ----------

        public static void Load()
        {
            // BuildMesh and BuildClips read the static fields that Parse fills, so this order is
            // required.
            Parse(Resource("moose.bin"));
            BuildMesh();
            BuildClips();
        }

        public static void Parse(byte[] compressed)
        {
            byte[] raw;
            using (var gz = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
            {
                var ms = new MemoryStream();
                gz.CopyTo(ms);
                raw = ms.ToArray();
            }
            var r = new BinaryReader(new MemoryStream(raw));
            // The whole stream is decompressed into memory before the MOOS tag is checked; every
            // read below must follow the file's field order exactly.
            if (new string(r.ReadChars(4)) != "MOOS") throw new Exception("LethalMoose: bad model data");
            int version = (int)r.ReadUInt32();

            // skeleton
            int nb = (int)r.ReadUInt32();
            boneNames = new string[nb];
            boneParents = new int[nb];
            restPos = new Vector3[nb];
            restRot = new Quaternion[nb];
            for (int i = 0; i < nb; i++)
            {
                boneNames[i] = ReadStr(r);
                boneParents[i] = r.ReadInt32();
                restPos[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                restRot[i] = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            }
            bonePaths = new string[nb];
            for (int i = 0; i < nb; i++)
                bonePaths[i] = boneParents[i] < 0 ? boneNames[i] : bonePaths[boneParents[i]] + "/" + boneNames[i];

            // mesh
            int nv = (int)r.ReadUInt32();
            // Vertex attributes are stored as separate blocks: all positions, then all normals,
            // then all UVs, then all weights, each nv entries long.
            var verts = new Vector3[nv]; var nrm = new Vector3[nv]; var uv = new Vector2[nv]; var weights = new BoneWeight[nv];
            for (int i = 0; i < nv; i++) verts[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            for (int i = 0; i < nv; i++) nrm[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            for (int i = 0; i < nv; i++) uv[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
            for (int i = 0; i < nv; i++)
            {
                var w = new BoneWeight();
                // Each vertex carries four influences, each a 16-bit bone index followed by a
                // float weight.
                w.boneIndex0 = r.ReadUInt16(); w.weight0 = r.ReadSingle();
                w.boneIndex1 = r.ReadUInt16(); w.weight1 = r.ReadSingle();
                w.boneIndex2 = r.ReadUInt16(); w.weight2 = r.ReadSingle();
                w.boneIndex3 = r.ReadUInt16(); w.weight3 = r.ReadSingle();
                weights[i] = w;
            }

            int ns = (int)r.ReadUInt32();
            submeshNames = new string[ns];
            var tris = new int[ns][];
            for (int i = 0; i < ns; i++)
            {
                submeshNames[i] = ReadStr(r);
                // ntr counts indices, not triangles, so it is three times the submesh's triangle
                // count.
                int ntr = (int)r.ReadUInt32();
                tris[i] = new int[ntr];
                for (int j = 0; j < ntr; j++) tris[i][j] = (int)r.ReadUInt32();
            }

            // One bind pose per bone, in the same bone order that BuildModel passes to the
            // renderer.
            var bind = new Matrix4x4[nb];
            for (int i = 0; i < nb; i++)
            {
                var m = new Matrix4x4();
                // Unity's single-index Matrix4x4 accessor is column-major, so the 16 floats are
                // read column by column.
                for (int j = 0; j < 16; j++) m[j] = r.ReadSingle();
                bind[i] = m;
            }

            // keep the raw data for building the mesh
            meshVerts = verts; meshNormals = nrm; meshUV = uv; meshWeights = weights; meshTris = tris; bindPoses = bind;

            // clips
            int nc = (int)r.ReadUInt32();
            for (int c = 0; c < nc; c++)
            {
                var cd = new ClipData();
                cd.name = ReadStr(r);
                cd.fps = r.ReadSingle();
                cd.frames = (int)r.ReadUInt32();
                cd.loop = r.ReadByte() != 0;
                int nt = (int)r.ReadUInt32();
                for (int t = 0; t < nt; t++)
                {
                    // Each track stores one rotation per frame and, when the flag byte is nonzero,
                    // also one position per frame.
                    var tr = new Track { bone = r.ReadUInt16() };
                    bool hasPos = r.ReadByte() != 0;
                    tr.rot = new Quaternion[cd.frames];
                    for (int f = 0; f < cd.frames; f++)
                        tr.rot[f] = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    if (hasPos)
                    {
                        tr.pos = new Vector3[cd.frames];
                        for (int f = 0; f < cd.frames; f++)
                            tr.pos[f] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    }
                    cd.tracks.Add(tr);
                }
                clipData[cd.name] = cd;
                clipFps = cd.fps;
            }
            // Leftover bytes mean the reads above did not match the file layout, so parsing fails
            // instead of keeping misaligned data.
            if (r.BaseStream.Position != r.BaseStream.Length)
                throw new Exception("LethalMoose: model data has " + (r.BaseStream.Length - r.BaseStream.Position) + " unread bytes");

            // root travel along z per frame of the Jump clip
            ClipData jd;
            int rootB = BoneIndex("Root");
            if (clipData.TryGetValue("Jump", out jd))
            {
                foreach (var t in jd.tracks)
                    if (t.bone == rootB && t.pos != null)
                    {
                        jumpTravel = new float[jd.frames];
                        for (int f = 0; f < jd.frames; f++)
                            jumpTravel[f] = t.pos[f].z - t.pos[0].z;
                        clipFps = jd.fps;
                    }
            }
        }

        // ---------- building ----------

        static void BuildMesh()
        {
            int nv = meshVerts.Length, ns = meshTris.Length;
            mesh = new Mesh { name = "BullMoose" };
            // 16-bit indices can address at most 65535 vertices, so larger meshes switch to 32-bit
            // indices.
            mesh.indexFormat = nv > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.vertices = meshVerts;
            mesh.normals = meshNormals;
            mesh.uv = meshUV;
            mesh.boneWeights = meshWeights;
            mesh.bindposes = bindPoses;
            mesh.subMeshCount = ns;
            // subMeshCount is set first so that each index list lands in its own submesh slot.
            for (int i = 0; i < ns; i++) mesh.SetTriangles(meshTris[i], i);
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            // Passing true frees the CPU copy, so the mesh can no longer be read or edited from
            // script; the raw arrays remain in the static fields.
            mesh.UploadMeshData(true);
        }

        static void BuildClips()
        {
            int rootB = BoneIndex("Root");
            foreach (var cd in clipData.Values)
            {
                // The Animation component that BuildModel adds needs legacy clips; looping clips
                // wrap around, and the others hold their last frame.
                var clip = new AnimationClip { name = cd.name, legacy = true, frameRate = cd.fps };
                clip.wrapMode = cd.loop ? WrapMode.Loop : WrapMode.ClampForever;
                foreach (var tr in cd.tracks)
                {
                    string path = bonePaths[tr.bone];
                    var rx = new AnimationCurve(); var ry = new AnimationCurve(); var rz = new AnimationCurve(); var rw = new AnimationCurve();
                    for (int f = 0; f < cd.frames; f++)
                    {
                        // Frame f is keyed at f / fps seconds, e.g. frame 15 at 30 fps lands at
                        // 0.5 s.
                        float t = f / cd.fps;
                        var q = tr.rot[f];
                        rx.AddKey(new Keyframe(t, q.x)); ry.AddKey(new Keyframe(t, q.y)); rz.AddKey(new Keyframe(t, q.z)); rw.AddKey(new Keyframe(t, q.w));
                    }
                    // Curve paths resolve relative to the Model object that holds the Animation in
                    // BuildModel.
                    clip.SetCurve(path, typeof(Transform), "localRotation.x", rx);
                    clip.SetCurve(path, typeof(Transform), "localRotation.y", ry);
                    clip.SetCurve(path, typeof(Transform), "localRotation.z", rz);
                    clip.SetCurve(path, typeof(Transform), "localRotation.w", rw);
                    if (tr.pos != null)
                    {
                        // the root's position track in Jump is left out of the clip;
                        // its travel is read through JumpTravelAt instead
                        if (tr.bone == rootB && cd.name == "Jump") continue;
                        var px = new AnimationCurve(); var py = new AnimationCurve(); var pz = new AnimationCurve();
                        for (int f = 0; f < cd.frames; f++)
                        {
                            float t = f / cd.fps;
                            var p = tr.pos[f];
                            px.AddKey(new Keyframe(t, p.x)); py.AddKey(new Keyframe(t, p.y)); pz.AddKey(new Keyframe(t, p.z));
                        }
                        clip.SetCurve(path, typeof(Transform), "localPosition.x", px);
                        clip.SetCurve(path, typeof(Transform), "localPosition.y", py);
                        clip.SetCurve(path, typeof(Transform), "localPosition.z", pz);
                    }
                }
                // Flips quaternion key signs where needed so that interpolation between
                // neighbouring keys takes the short way round.
                clip.EnsureQuaternionContinuity();
                clips[cd.name] = clip;
            }
        }

        public static float ClipLength(string name)
        {
            ClipData cd;
            // Length runs from the first key to the last, e.g. 31 frames at 30 fps gives 1 s; an
            // unknown name also gives 1 s.
            return clipData.TryGetValue(name, out cd) ? (cd.frames - 1) / cd.fps : 1f;
        }

        // root travel along z in the Jump clip at time t
        public static float JumpTravelAt(float t)
        {
            if (jumpTravel == null || jumpTravel.Length == 0) return 0f;
            // Turns seconds into a fractional frame with clipFps and clamps it to the table, then
            // blends the two nearest entries, e.g. t = 0.51 at 30 fps gives frame 15.3, 30% of the
            // way from entry 15 to entry 16.
            float f = Mathf.Clamp(t * clipFps, 0f, jumpTravel.Length - 1);
            // Capping i0 one short of the end keeps i0 + 1 in range; at the last frame this blends
            // entries Length-2 and Length-1 with weight 1, which returns the final value.
            int i0 = Mathf.Min((int)f, jumpTravel.Length - 2);
            return Mathf.Lerp(jumpTravel[i0], jumpTravel[i0 + 1], f - i0);
        }

        public static Animation BuildModel(Transform parent, out SkinnedMeshRenderer smr, out Transform[] bones)
        {
            var rootGo = new GameObject("Model");
            // Model becomes the Animation's object, so clip bone paths resolve from here.
            rootGo.transform.SetParent(parent, false);

            bones = new Transform[boneNames.Length];
            // Every bone object is created before any parenting, so this step does not depend on
            // bone order.
            for (int i = 0; i < boneNames.Length; i++)
                bones[i] = new GameObject(boneNames[i]).transform;
            for (int i = 0; i < boneNames.Length; i++)
            {
                // Bones with a negative parent index hang directly under Model, which makes their
                // names the first segment of bonePaths.
                bones[i].SetParent(boneParents[i] < 0 ? rootGo.transform : bones[boneParents[i]], false);
                bones[i].localPosition = restPos[i];
                bones[i].localRotation = restRot[i];
                bones[i].localScale = Vector3.one;
            }

            var bodyGo = new GameObject("Body");
            bodyGo.transform.SetParent(rootGo.transform, false);
            smr = bodyGo.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = mesh;
            smr.bones = bones;
            // When no bone is named Root, BoneIndex returns -1 and this falls back to bone 0.
            smr.rootBone = bones[Math.Max(0, BoneIndex("Root"))];
            // With updateWhenOffscreen off, culling uses the fixed localBounds set below instead
            // of bounds from the animated pose.
            smr.updateWhenOffscreen = false;
            smr.quality = SkinQuality.Bone4;
            smr.localBounds = new Bounds(new Vector3(0f, 1.6f, -0.5f), new Vector3(3.5f, 4.5f, 5.5f));

            var anim = rootGo.AddComponent<Animation>();
            anim.playAutomatically = false;
            // The animation stops updating while none of its renderers is visible.
            anim.cullingType = AnimationCullingType.BasedOnRenderers;
            // The same clip objects are shared by every model built, and each is added under its
            // clip name.
            foreach (var kv in clips) anim.AddClip(kv.Value, kv.Key);
            return anim;
        }

        /// <summary>
        /// Filled on the first Materials call and reused afterwards.
        /// </summary>
        static Material[] materials;

        static Texture2D Tex(string res, bool linear)
        {
            // The 2x2 size is a placeholder that LoadImage replaces; linear is true for normal and
            // mask data and false for colour images stored in sRGB.
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, true, linear);
            ImageConversion.LoadImage(t, Resource(res), false);
            t.wrapMode = TextureWrapMode.Repeat;
            t.anisoLevel = 4;
            t.filterMode = FilterMode.Trilinear;
            // Builds mipmaps and then drops the CPU copy, which makes the texture non-readable.
            t.Apply(true, true);
            return t;
        }

        static Material LitTemplate()
        {
            // take HDRP's own Lit material as a template so every pass is correct,
            // then swap in our textures
            var shader = Shader.Find("HDRP/Lit");
            if (shader != null) return new Material(shader);
            // Falls back to cloning any loaded material that already uses HDRP/Lit, and then to
            // Standard or HDRP/Unlit.
            foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
                if (m != null && m.shader != null && m.shader.name == "HDRP/Lit") return new Material(m);
            Plugin.Log.LogWarning("HDRP/Lit not found, using the first available shader");
            return new Material(Shader.Find("Standard") ?? Shader.Find("HDRP/Unlit"));
        }

        static Material Make(string name, Texture2D col, Texture2D nrm, Texture2D mask, Color tint, float smooth)
        {
            var m = LitTemplate();
            m.name = name;
            // clear optional texture slots the HDRP template may come with
            foreach (var p in new[] { "_EmissiveColorMap", "_DetailMap", "_HeightMap", "_BentNormalMap",
                                       "_CoatMaskMap", "_SpecularColorMap", "_ThicknessMap", "_AnisotropyMap",
                                       "_TangentMap", "_SubsurfaceMaskMap", "_IridescenceThicknessMap" })
                if (m.HasProperty(p)) m.SetTexture(p, null);
            if (m.HasProperty("_EmissiveColor")) m.SetColor("_EmissiveColor", Color.black);
            m.SetTexture("_BaseColorMap", col);
            m.SetColor("_BaseColor", tint);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            // The normal-map keywords are set explicitly so that the shader variant matches
            // whether a normal map is present.
            if (nrm != null) { m.SetTexture("_NormalMap", nrm); m.SetFloat("_NormalScale", 1f); m.EnableKeyword("_NORMALMAP"); m.EnableKeyword("_NORMALMAP_TANGENT_SPACE"); }
            else { m.SetTexture("_NormalMap", null); m.DisableKeyword("_NORMALMAP"); }
            if (mask != null)
            {
                // R=metallic G=occlusion B=emission A=smoothness (HDRP Mask Map)
                m.SetTexture("_MaskMap", mask);
                m.EnableKeyword("_MASKMAP");
                // full remap ranges for smoothness and occlusion, metallic held at 0
                m.SetFloat("_SmoothnessRemapMin", 0f); m.SetFloat("_SmoothnessRemapMax", 1f);
                m.SetFloat("_AORemapMin", 0f); m.SetFloat("_AORemapMax", 1f);
                // Setting both min and max to 0 pins metallic at 0, whatever the mask's R channel
                // holds.
                if (m.HasProperty("_MetallicRemapMin")) { m.SetFloat("_MetallicRemapMin", 0f); m.SetFloat("_MetallicRemapMax", 0f); }
            }
            else { m.SetTexture("_MaskMap", null); m.DisableKeyword("_MASKMAP"); m.SetFloat("_Smoothness", smooth); }
            // let HDRP re-derive everything from the properties we just set
            try { UnityEngine.Rendering.HighDefinition.HDMaterial.ValidateMaterial(m); } catch (Exception e) { Plugin.Log.LogDebug("ValidateMaterial: " + e.Message); }
            // If ValidateMaterial throws, the error is only logged and the material is returned as
            // configured.
            return m;
        }

        public static Material[] Materials()
        {
            if (materials != null) return materials;
            // Each texture is loaded once, for the single material built from it; the eye uses no
            // image, only a dark tint over a black texture.
            var body = Make("Moose_Body", Tex("body_col.jpg", false), Tex("body_nrm.png", true), Tex("body_mask.png", true), Color.white, 0.3f);
            var eye = Make("Moose_Eye", Texture2D.blackTexture, null, null, new Color(0.03f, 0.02f, 0.015f), 0.92f);
            var antler = Make("Moose_Antler", Tex("ant_col.jpg", false), Tex("ant_nrm.png", true), Tex("ant_mask.png", true), Color.white, 0.4f);
            // One entry per submesh, in submesh order.
            materials = new Material[submeshNames.Length];
            for (int i = 0; i < submeshNames.Length; i++)
            {
                string n = submeshNames[i].ToLowerInvariant();
                // antler is tested before eye, and any name that matches neither gets the body
                // material, e.g. Eye_L gets the eye material.
                materials[i] = n.Contains("antler") ? antler : (n.Contains("eye") ? eye : body);
            }
            return materials;
        }

        // raw mesh data from the file
        public static Vector3[] meshVerts, meshNormals;
        public static Vector2[] meshUV;
        public static BoneWeight[] meshWeights;
        public static int[][] meshTris;
        public static Matrix4x4[] bindPoses;
    }
}
