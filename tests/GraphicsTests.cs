/*
 * Tests skinned-mesh bone data and effect info types built on Unity objects. SkinnedMeshInfo is
 * saved to a file and loaded from both the file and a byte array, cloned, and switched between its
 * skinned and static renderers, and bone id lists are checked for runs that count up. Effect
 * helpers take a detail level from a level_N tag in an object's path below an effect root.
 * Particle, trail and renderer info objects copy settings from their source components.
 */
using System.IO;
using Common.Graphics;
using UnityEngine;
using Xunit;
using Mode = UnityEngine.ParticleSystemCurveMode;

public class GraphicsTests
{
    /// <summary>
    /// Two bone entries of different lengths let the saved size and the clone be checked entry by
    /// entry.
    /// </summary>
    static SkinnedMeshInfo MakeInfo()
    {
        return new SkinnedMeshInfo
        {
            bonePaletteSize = 30, boneNum = 5, maxPaletteSize = 40, maxVertexInfluences = 4,
            bones = new[] { new SkinnedMeshBones { boneIds = new byte[] { 0, 1, 2 } }, new SkinnedMeshBones { boneIds = new byte[] { 7, 9 } } },
        };
    }

    /// <summary>
    /// Checks every field that MakeInfo sets apart from the renderers.
    /// </summary>
    static void AssertSameAsMade(SkinnedMeshInfo info)
    {
        Assert.Equal(new byte[] { 30, 5, 40, 4 }, new[] { info.bonePaletteSize, info.boneNum, info.maxPaletteSize, info.maxVertexInfluences });
        Assert.Equal(2, info.bones.Length);
        Assert.Equal(new byte[] { 0, 1, 2 }, info.bones[0].boneIds);
        Assert.Equal(new byte[] { 7, 9 }, info.bones[1].boneIds);
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void SkinnedMeshInfoSavesAndLoadsThroughFilesAndBytes()
    {
        string path = Path.GetTempFileName();
        try
        {
            // The file starts at 100 bytes, so the expected length of 21 shows that Save truncates
            // the file rather than writing over its start.
            File.WriteAllBytes(path, new byte[100]);
            MakeInfo().Save(path);
            // 4 header bytes, the entry count, then a length and the ids per entry
            Assert.Equal(4 + 4 + (4 + 3) + (4 + 2), new FileInfo(path).Length);

            SkinnedMeshInfo fromFile = new SkinnedMeshInfo();
            Assert.True(fromFile.Load(path));
            AssertSameAsMade(fromFile);
            Assert.False(new SkinnedMeshInfo().Load(path + ".missing"));

            SkinnedMeshInfo fromBytes = new SkinnedMeshInfo();
            // The result of the byte-array Load is not checked; only the fields it fills are.
            fromBytes.Load(File.ReadAllBytes(path));
            AssertSameAsMade(fromBytes);

            // Keeping the header, the count and only the first entry leaves the second entry
            // missing, and Load is expected to fail.
            byte[] cut = new byte[4 + 4 + (4 + 3)];
            System.Array.Copy(File.ReadAllBytes(path), cut, cut.Length);
            File.WriteAllBytes(path, cut);
            Assert.False(new SkinnedMeshInfo().Load(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void SkinnedMeshInfoCloneCopiesBoneIdsAndSharesRenderers()
    {
        SkinnedMeshInfo info = MakeInfo();
        info.skinnedMeshRenderer = new GameObject("skin").AddComponent<SkinnedMeshRenderer>();
        SkinnedMeshInfo clone = (SkinnedMeshInfo)info.Clone();
        // Changing the source after cloning must not reach the clone, so the boneIds arrays are
        // copied while the renderer reference is shared.
        info.bones[0].boneIds[0] = 99;
        AssertSameAsMade(clone);
        Assert.Same(info.skinnedMeshRenderer, clone.skinnedMeshRenderer);

        // An empty array clones to null, both for an entry's boneIds and for the bones array
        // itself.
        info.bones[1].boneIds = new byte[0];
        Assert.Null(((SkinnedMeshInfo)info.Clone()).bones[1].boneIds);
        info.bones = new SkinnedMeshBones[0];
        Assert.Null(((SkinnedMeshInfo)info.Clone()).bones);
    }

    [Fact]
    public void IsSequencedNeedsIdsCountingUpFromTheOffset()
    {
        SkinnedMeshBones b = new SkinnedMeshBones { boneIds = new byte[] { 2, 3, 4 } };
        Assert.True(b.IsSequenced(2));
        // {2, 3, 4} counts up by one from 2 but not from the default offset; an empty list counts
        // as sequenced and a null one does not.
        Assert.False(b.IsSequenced());
        Assert.True(new SkinnedMeshBones { boneIds = new byte[0] }.IsSequenced());
        Assert.False(new SkinnedMeshBones().IsSequenced());
    }

    [Fact]
    public void EnableSMeshShowsTheStaticMeshOnlyWhenBothRenderersExist()
    {
        GameObject go = new GameObject("mesh");
        SkinnedMeshRenderer skin = go.AddComponent<SkinnedMeshRenderer>();
        MeshRenderer mesh = go.AddComponent<MeshRenderer>();
        SkinnedMeshInfo info = new SkinnedMeshInfo { skinnedMeshRenderer = skin, staticMeshRenderer = mesh };

        // Turning the static mesh on disables the skinned renderer and enables the static one, and
        // turning it off reverses both.
        Assert.True(info.EnableSMesh(true));
        Assert.Equal(new[] { true, false, true }, new[] { info.isSMeshActived, skin.enabled, mesh.enabled });
        Assert.True(info.EnableSMesh(false));
        Assert.Equal(new[] { false, true, false }, new[] { info.isSMeshActived, skin.enabled, mesh.enabled });

        skin.enabled = false;
        info.staticMeshRenderer = null;
        // Without a static renderer the call fails and leaves the flag off, yet it turns the
        // skinned renderer back on.
        Assert.False(info.EnableSMesh(true));
        Assert.Equal(new[] { false, true }, new[] { info.isSMeshActived, skin.enabled });
    }

    [Fact]
    public void ParseLODUsesTheFirstLevelTagBelowTheRootClampedToOneToThree()
    {
        // the root's own name is not part of the path
        GameObject root = new GameObject("level_3");
        GameObject fx = Child("fx", root);
        GameObject level = Child("level_2", fx);
        GameObject spark = Child("spark", level);
        int Lod() => VFXInfo_Utils.ParseLOD(spark.transform, root.transform);
        // Below the root the path is fx/level_2/spark, so the level_2 tag gives 2.
        Assert.Equal(2, Lod());

        level.name = "level_7";
        // 7 is clamped down to 3, 0 is raised to 1, and a path with no tag gives 1.
        Assert.Equal(3, Lod());
        level.name = "level_0";
        Assert.Equal(1, Lod());
        level.name = "plain";
        Assert.Equal(1, Lod());
        // too large for int: skipped in favour of a later tag
        fx.name = "level_99999999999";
        level.name = "level_2";
        Assert.Equal(2, Lod());
        // an effect's own root: nothing lies below it, whatever stands above
        GameObject boom = Child("fx_boom", root);
        Assert.Equal(1, VFXInfo_Utils.ParseLOD(boom.transform, boom.transform));
    }

    static ParticleSystem.MinMaxCurve Curve(Mode mode, float constant, float min, float max)
    {
        return new ParticleSystem.MinMaxCurve { mode = mode, constant = constant, constantMin = min, constantMax = max };
    }

    [Fact]
    public void ParticleInfoPacksModesAndKeepsOnlyConstants()
    {
        GameObject root = new GameObject("root");
        // sparks sits under level_3 below the root, so its detail level is 3.
        GameObject go = Child("sparks", Child("level_3", root));
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        ps.main.maxParticles = 50;
        ps.main.startSpeed = Curve(Mode.TwoConstants, 0f, 2f, 5f);
        ps.main.startSize = Curve(Mode.Constant, 0.5f, 0f, 0f);
        ps.main.gravityModifier = Curve(Mode.Curve, 9f, 0f, 0f);

        VFXInfo_PS info = new VFXInfo_PS();
        // Init takes an index, the particle system and the root that bounds the level-tag search.
        info.Init(4, ps, root.transform);
        // modes 3, 0 and 1 in bits 0-1, 2-3 and 4-5
        Assert.Equal(19, info.modeBits);
        Assert.Equal(4, info.index);
        Assert.Equal(3, info.GetLOD());
        Assert.Equal(50, info.maxParticle);
        Assert.Equal(new[] { Mode.TwoConstants, Mode.Constant, Mode.Curve },
            new[] { info.GetStartSpeedMode(), info.GetStartSizeMode(), info.GetGravityModifierMode() });
        // TwoConstants keeps its max and min, Constant copies its value into both, and Curve keeps
        // neither and gives 1 for both.
        Assert.Equal(new[] { 5f, 2f, 0.5f, 0.5f, 1f, 1f },
            new[] { info.startSpeed, info.minStartSpeed, info.startSize, info.minStartSize, info.gravityModifier, info.minGravityModifier });

        ps.main.startSpeed = Curve(Mode.Constant, 6f, 0f, 0f);
        ps.main.startSize = Curve(Mode.TwoCurves, 8f, 0f, 0f);
        ps.main.gravityModifier = Curve(Mode.TwoConstants, 0f, -1f, 3f);
        // Calling Init again on the same info overwrites every field, modeBits included.
        info.Init(4, ps, root.transform);
        // 0 | 2 << 2 | 3 << 4
        Assert.Equal(56, info.modeBits);
        // The TwoCurves size falls back to 1 like the Curve mode before it, and TwoConstants gives
        // 3 as max and -1 as min.
        Assert.Equal(new[] { 6f, 6f, 1f, 1f, 3f, -1f },
            new[] { info.startSpeed, info.minStartSpeed, info.startSize, info.minStartSize, info.gravityModifier, info.minGravityModifier });
    }

    [Fact]
    public void TrailAndRendererInfoCopyTheirSource()
    {
        GameObject root = new GameObject("root");
        GameObject go = Child("trail", Child("level_2", Child("fx", root)));
        go.layer = 5;
        TrailRenderer tr = go.AddComponent<TrailRenderer>();
        tr.startWidth = 1f;
        tr.endWidth = 0.25f;
        tr.time = 0.5f;

        VFXInfo_TR trail = new VFXInfo_TR();
        // The level_2 tag below fx gives a detail level of 2.
        trail.Init(7, tr, root.transform);
        Assert.Equal(7, trail.index);
        Assert.Equal(2, trail.GetLOD());
        Assert.Equal(new[] { 1f, 0.25f, 0.5f }, new[] { trail.startWidth, trail.endWidth, trail.time });

        tr.enabled = false;
        RendererInfo ri = new RendererInfo();
        // RendererInfo records the renderer, its enabled flag and the layer of its GameObject.
        ri.Init(tr);
        Assert.Same(tr, ri.renderer);
        Assert.False(ri.enabled);
        Assert.Equal(5, ri.layer);

        // A null renderer resets all three: no renderer, disabled, layer 0.
        ri.Init(null);
        Assert.Null(ri.renderer);
        Assert.False(ri.enabled);
        Assert.Equal(0, ri.layer);
    }
}
