// Stand-in for UnityEngine rendering (Shader, Material, Renderer kinds, Light, Projector, Graphics, QualitySettings, Gizmos, UnityEngine.Rendering): settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>A shader known by name only: every shader name is "found" (there are no shader files to look in).</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> sPropertyIDs = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> sGlobals = new Dictionary<int, object>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        /// <summary>
        /// Any non-empty name yields a shader, cached so that the same name gives the same object,
        /// unlike Unity, which returns null when no shader of that name is in the build.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            if (!sShaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                sShaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!sPropertyIDs.TryGetValue(name, out id))
            {
                id = sPropertyIDs.Count + 1;
                sPropertyIDs[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            sGlobals[PropertyToID(name)] = value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            sGlobals[PropertyToID(name)] = value;
        }
    }

    /// <summary>A material: its shader, render queue, keywords and property values.</summary>
    public class Material : Object
    {
        private Dictionary<int, object> mProperties = new Dictionary<int, object>();
        private HashSet<string> mKeywords = new HashSet<string>();
        private int mRenderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            mProperties = new Dictionary<int, object>(source.mProperties);
            mKeywords = new HashSet<string>(source.mKeywords);
            mRenderQueue = source.mRenderQueue;
        }

        public Shader shader { get; set; }

        /// <summary>The queue set on the material, else the geometry queue.</summary>
        public int renderQueue
        {
            // With no queue set (-1) this gives Geometry, 2000, whatever the shader is, unlike
            // Unity, which then returns the shader's own queue.
            get { return mRenderQueue >= 0 ? mRenderQueue : (int)RenderQueue.Geometry; }
            set { mRenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>Shaders have no property lists here: a material takes every property.</summary>
        public bool HasProperty(string name)
        {
            // Always true, unlike Unity, which returns false for a property the material's shader
            // does not declare, so code that branches on it always takes the property path here.
            return true;
        }

        public void EnableKeyword(string keyword)
        {
            mKeywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            mKeywords.Remove(keyword);
        }

        private T Get<T>(int id, T fallback)
        {
            object v;
            return mProperties.TryGetValue(id, out v) && v is T t ? t : fallback;
        }

        public void SetColor(string name, Color value) { mProperties[Shader.PropertyToID(name)] = value; }
        public Color GetColor(string name) { return Get(Shader.PropertyToID(name), new Color(1f, 1f, 1f, 1f)); }

        public void SetFloat(string name, float value) { mProperties[Shader.PropertyToID(name)] = value; }

        public void SetInt(string name, int value) { mProperties[Shader.PropertyToID(name)] = (float)value; }

        public void SetVector(string name, Vector4 value) { mProperties[Shader.PropertyToID(name)] = value; }

        public void SetTexture(string name, Texture value) { mProperties[Shader.PropertyToID(name)] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }

        public void SetTextureOffset(string name, Vector2 value) { mProperties[Shader.PropertyToID(name + "_ST_Offset")] = value; }
    }

    /// <summary>The base of everything that would draw: its materials and settings; it draws nothing.</summary>
    public class Renderer : Component
    {
        private Material[] mSharedMaterials = new Material[0];
        private bool[] mOwnMaterial = new bool[0];

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        /// <summary>World bounds: the mesh's bounds placed by the transform where there is a mesh, else a point at the position.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = GetBoundsMesh();
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Vector3 wmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 wmax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    Vector3 w = transform.TransformPoint(corner);
                    wmin = new Vector3(Math.Min(wmin.x, w.x), Math.Min(wmin.y, w.y), Math.Min(wmin.z, w.z));
                    wmax = new Vector3(Math.Max(wmax.x, w.x), Math.Max(wmax.y, w.y), Math.Max(wmax.z, w.z));
                }
                return new Bounds((wmin + wmax) * 0.5f, wmax - wmin);
            }
        }

        internal virtual Mesh GetBoundsMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }

        public Material sharedMaterial
        {
            get { return mSharedMaterials.Length > 0 ? mSharedMaterials[0] : null; }
            set
            {
                if (mSharedMaterials.Length == 0)
                {
                    sharedMaterials = new Material[] { value };
                }
                else
                {
                    Material[] mats = (Material[])mSharedMaterials.Clone();
                    mats[0] = value;
                    sharedMaterials = mats;
                }
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mSharedMaterials.Clone(); }
            set
            {
                mSharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                mOwnMaterial = new bool[mSharedMaterials.Length];
            }
        }

        /// <summary>This renderer's own copy of its first material (made on first use, as the engine does).</summary>
        public Material material
        {
            get
            {
                Material[] mats = materials;
                return mats.Length > 0 ? mats[0] : null;
            }
            set
            {
                sharedMaterial = value;
                bool[] own = (bool[])mOwnMaterial.Clone();
                own[0] = true;
                mOwnMaterial = own;
            }
        }

        /// <summary>This renderer's own copies of its materials.</summary>
        public Material[] materials
        {
            get
            {
                // New arrays each time: a clone made by Instantiate may still share the old ones.
                Material[] mats = (Material[])mSharedMaterials.Clone();
                for (int i = 0; i < mats.Length; i++)
                {
                    if (!mOwnMaterial[i] && mats[i] != null)
                    {
                        Material copy = new Material(mats[i]);
                        copy.name = mats[i].name + " (Instance)";
                        mats[i] = copy;
                    }
                }
                mSharedMaterials = mats;
                mOwnMaterial = new bool[mats.Length];
                for (int i = 0; i < mOwnMaterial.Length; i++)
                {
                    mOwnMaterial[i] = true;
                }
                return (Material[])mats.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < mOwnMaterial.Length; i++)
                {
                    mOwnMaterial[i] = true;
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        internal override Mesh GetBoundsMesh()
        {
            return sharedMesh;
        }

        /// <summary>Takes a snapshot of the mesh as posed: nothing is animated, so it is the mesh itself.</summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (sharedMesh == null)
            {
                return;
            }
            mesh.vertices = sharedMesh.vertices;
            mesh.normals = sharedMesh.normals;
            mesh.tangents = sharedMesh.tangents;
            mesh.colors = sharedMesh.colors;
            mesh.uv = sharedMesh.uv;
            mesh.uv2 = sharedMesh.uv2;
            mesh.subMeshCount = sharedMesh.subMeshCount;
            for (int i = 0; i < sharedMesh.subMeshCount; i++)
            {
                mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool autodestruct { get; set; }

        /// <summary>Forgets the trail drawn so far (none is drawn here).</summary>
        public void Clear()
        {
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] mPositions = new Vector3[2];

        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get { return mPositions.Length; }
            set { Array.Resize(ref mPositions, Math.Max(value, 0)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            mPositions[index] = position;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 10f;
    }

    public static class Graphics
    {
        /// <summary>Copies source into destination through a material: no pixels are drawn here.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public static class QualitySettings
    {
        private static int sLevel = 2;

        /// <summary>
        /// Only these three fixed levels exist, starting at index 2 ("High"), whereas Unity takes
        /// the level names and the starting level from the project's quality settings.
        /// </summary>
        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int antiAliasing { get; set; }
        public static int masterTextureLimit { get; set; }
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return sLevel;
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            sLevel = Math.Clamp(index, 0, names.Length - 1);
        }
    }

    /// <summary>Editor scene-view drawing: there is no scene view, the calls only keep the colour.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        GeometryLast = 2500,
        Transparent = 3000,
        Overlay = 4000
    }

    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        BeforeDepthNormalsTexture = 2,
        AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4,
        AfterGBuffer = 5,
        BeforeLighting = 6,
        AfterLighting = 7,
        BeforeFinalPass = 8,
        AfterFinalPass = 9,
        BeforeForwardOpaque = 10,
        AfterForwardOpaque = 11,
        BeforeImageEffectsOpaque = 12,
        AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14,
        AfterSkybox = 15,
        BeforeForwardAlpha = 16,
        AfterForwardAlpha = 17,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20,
        BeforeReflections = 21,
        AfterReflections = 22,
        BeforeHaloAndLensFlares = 23,
        AfterHaloAndLensFlares = 24
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2,
        Depth = 3,
        DepthNormals = 4
    }

    public enum GraphicsDeviceType
    {
        OpenGL2 = 0,
        Direct3D9 = 1,
        Direct3D11 = 2,
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21
    }

    /// <summary>A render target named by a temporary-texture id, a built-in target or a texture.</summary>
    public struct RenderTargetIdentifier
    {
        public readonly int NameID;
        public readonly BuiltinRenderTextureType Type;
        public readonly Texture Texture;

        public RenderTargetIdentifier(int nameID)
        {
            NameID = nameID;
            Type = BuiltinRenderTextureType.None;
            Texture = null;
        }

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            NameID = -1;
            Type = type;
            Texture = null;
        }

        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }

        public override string ToString()
        {
            return Texture != null ? Texture.name : NameID >= 0 ? "id " + NameID : Type.ToString();
        }
    }

    /// <summary>A list of drawing commands for a camera: recorded (as text) and never executed.</summary>
    public class CommandBuffer : IDisposable
    {
        private readonly List<string> mCommands = new List<string>();

        public string name { get; set; } = "";

        public void Clear()
        {
            mCommands.Clear();
        }

        public void GetTemporaryRT(int nameID, int width, int height)
        {
            mCommands.Add("GetTemporaryRT " + nameID + " " + width + "x" + height);
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter)
        {
            mCommands.Add("GetTemporaryRT " + nameID + " " + width + "x" + height + " " + filter);
        }

        public void ReleaseTemporaryRT(int nameID)
        {
            mCommands.Add("ReleaseTemporaryRT " + nameID);
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
            mCommands.Add("SetRenderTarget " + rt);
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            mCommands.Add("ClearRenderTarget " + clearDepth + " " + clearColor + " " + backgroundColor);
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
            mCommands.Add("Blit " + source + " " + dest);
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat)
        {
            Blit(source, dest, mat, -1);
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass)
        {
            mCommands.Add("Blit " + source + " " + dest + " " + (mat != null ? mat.name : "") + " " + pass);
        }

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
            mCommands.Add("DrawRenderer " + (renderer != null ? renderer.name : "") + " " + submeshIndex + " " + shaderPass);
        }

        public void SetGlobalColor(int nameID, Color value)
        {
            mCommands.Add("SetGlobalColor " + nameID + " " + value);
        }

        public void SetGlobalVector(int nameID, Vector4 value)
        {
            mCommands.Add("SetGlobalVector " + nameID + " " + value);
        }

        public void SetGlobalVector(string name, Vector4 value)
        {
            SetGlobalVector(Shader.PropertyToID(name), value);
        }

        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value)
        {
            mCommands.Add("SetGlobalTexture " + nameID + " " + value);
        }

        public void SetGlobalTexture(string name, RenderTargetIdentifier value)
        {
            SetGlobalTexture(Shader.PropertyToID(name), value);
        }

        public void Release()
        {
            mCommands.Clear();
        }

        public void Dispose()
        {
            mCommands.Clear();
        }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>The profiler: only its namespace is named by the program.</summary>
    public static class Profiler
    {
    }
}
