/*
 * Captures visual-effect settings from Unity components as serializable data. RendererInfo records
 * a renderer's enabled flag and layer. VFXInfo_PS records a particle system's main-module speed,
 * size, gravity and particle limit, and VFXInfo_TR records a trail renderer's lifetime and widths;
 * each carries an index and a LOD level. Both take that level from VFXInfo_Utils.ParseLOD, which
 * reads level_N tags from the names on the path between the component's transform and a root.
 */
using System;
using UnityEngine;
using System.Text.RegularExpressions;

namespace Common.Graphics
{

    [Serializable]
    public class RendererInfo
    {
        public Renderer renderer;
        public bool enabled;
        public int layer;

        /// <summary>
        /// A null renderer resets all three fields, so a reused instance keeps nothing from an
        /// earlier renderer.
        /// </summary>
        public void Init(Renderer r)
        {
            if (r != null)
            {
                renderer = r;
                enabled = r.enabled;
                layer = renderer.gameObject.layer;
            }
            else
            {
                renderer = null;
                enabled = false;
                layer = 0;
            }
        }
    }

    public static class VFXInfo_Utils
    {
        public const string LODTagRegx = "level_(\\d+)";

        /// <summary>
        /// Splits the path on '/' and takes the number from the first segment holding level_
        /// followed by digits, anywhere in its name. Example: "fx_level_2" gives 2, "level_7" is
        /// clamped to 3, and a path with no tag keeps the default 1.
        /// </summary>
        public static int ParseLOD(Transform cur, Transform root)
        {
            int level = 1;
            // get parent transforms
            string path = cur.GetHierarchyPathFrom(root);
            string[] levels = path.Split('/');
            foreach (var curTag in levels)
            {
                // extract lod info
                string name = curTag.Trim();
                Match m = Regex.Match(name, LODTagRegx);
                if( m.Success )
                {
                    // If the digits overflow int, TryParse sets level to 0 and the search goes on;
                    // a later tag can still set it, otherwise 0 is clamped up to 1.
                    if( m.Groups.Count == 2 && int.TryParse( m.Groups[1].Value, out level) )
                        break;
                }

            }
            return Mathf.Clamp(level, 1, 3);
        }
    }

    [Serializable]
    public struct VFXInfo_PS : VFXInfo
    {
        public short index;
        /// <summary>
        /// Stored as a byte; ParseLOD keeps it within 1..3.
        /// </summary>
        public byte lod;

        // modeBits 从低位开始依次存 
        // startSpeed              2bit
        // startSize               2bit
        // gravityModifier         2bit
        public byte modeBits;

        /// <summary>
        /// For Constant modes the max and min fields hold the same value; for curve modes both are
        /// 1 (see Init).
        /// </summary>
        public float startSpeed;
        public float startSize;
        public float gravityModifier;

        public float minStartSpeed;
        public float minStartSize;
        public float minGravityModifier;

        public int maxParticle;

        public int GetLOD()
        {
            return lod;
        }

        public void SetLOD(int lod)
        {
            this.lod = (byte)lod;
        }

        /// <summary>
        /// Each setter clears its own 2-bit field before ORing in the mode: 252 clears bits 0-1,
        /// 243 bits 2-3 and 207 bits 4-5. ParticleSystemCurveMode values 0 to 3 fit in two bits.
        /// Example: a start-size mode of 2 is stored as 8, and GetStartSizeMode reads (8 &amp; 12)
        /// &gt;&gt; 2 = 2.
        /// </summary>
        private void _SetStartSpeedMode(ParticleSystemCurveMode mode)
        {
            modeBits &= 252;
            modeBits |= (byte)mode;
        }

        private void _SetStartSizeMode(ParticleSystemCurveMode mode)
        {
            modeBits &= 243;
            modeBits |= (byte)((int)mode << 2);
        }

        private void _SetGravityModifierMode(ParticleSystemCurveMode mode)
        {
            modeBits &= 207;
            modeBits |= (byte)((int)mode << 4);
        }

        public ParticleSystemCurveMode GetStartSpeedMode()
        {
            // The getters mask the same fields back out: 3, 12 and 48 select bits 0-1, 2-3 and
            // 4-5.
            return (ParticleSystemCurveMode)(modeBits & 3);
        }

        public ParticleSystemCurveMode GetStartSizeMode()
        {
            return (ParticleSystemCurveMode)((modeBits & 12) >> 2);
        }

        public ParticleSystemCurveMode GetGravityModifierMode()
        {
            return (ParticleSystemCurveMode)((modeBits & 48) >> 4);
        }


        public void Init(int index, ParticleSystem ps, Transform root)
        {
            // The index is truncated to short and the LOD to byte; modeBits is zeroed so no bits
            // from an earlier Init remain, including the top two that no setter touches.
            this.index = (short)index;
            this.lod = (byte)VFXInfo_Utils.ParseLOD(ps.transform, root);
            modeBits = 0;

            var main = ps.main;
            maxParticle = main.maxParticles;

            ParticleSystem.MinMaxCurve mmcStartSpeed = main.startSpeed;
            ParticleSystem.MinMaxCurve mmcStartSize = main.startSize;
            ParticleSystem.MinMaxCurve mmcGravityModifier = main.gravityModifier;

            _SetStartSpeedMode(mmcStartSpeed.mode);
            _SetStartSizeMode(mmcStartSize.mode);
            _SetGravityModifierMode(mmcGravityModifier.mode);

            // Constant copies its one value into both max and min, TwoConstants splits into
            // constantMax and constantMin, and curve modes store 1 for both; size and gravity
            // follow the same pattern.
            if (mmcStartSpeed.mode == ParticleSystemCurveMode.Constant)
            {
                this.startSpeed = mmcStartSpeed.constant;
                this.minStartSpeed = this.startSpeed;
            }
            else if (mmcStartSpeed.mode == ParticleSystemCurveMode.TwoConstants)
            {
                this.startSpeed = mmcStartSpeed.constantMax;
                this.minStartSpeed = mmcStartSpeed.constantMin;
            }
            else
            {
                this.startSpeed = 1;
                this.minStartSpeed = 1;
            }

            if (mmcStartSize.mode == ParticleSystemCurveMode.Constant)
            {
                this.startSize = mmcStartSize.constant;
                this.minStartSize = this.startSize;
            }
            else if (mmcStartSize.mode == ParticleSystemCurveMode.TwoConstants)
            {
                this.startSize = mmcStartSize.constantMax;
                this.minStartSize = mmcStartSize.constantMin;
            }
            else
            {
                this.startSize = 1;
                this.minStartSize = 1;
            }

            if (mmcGravityModifier.mode == ParticleSystemCurveMode.Constant)
            {
                this.gravityModifier = mmcGravityModifier.constant;
                this.minGravityModifier = this.gravityModifier;
            }
            else if (mmcGravityModifier.mode == ParticleSystemCurveMode.TwoConstants)
            {
                this.gravityModifier = mmcGravityModifier.constantMax;
                this.minGravityModifier = mmcGravityModifier.constantMin;
            }
            else
            {
                this.gravityModifier = 1;
                this.minGravityModifier = 1;
            }
        }
    }

    [Serializable]
    public struct VFXInfo_TR : VFXInfo
    {
        public int index;
        public int lod;
        public float time;
        public float startWidth;
        public float endWidth;

        public int GetLOD()
        {
            return lod;
        }

        public void SetLOD(int lod)
        {
            this.lod = lod;
        }

        /// <summary>
        /// Tags the trail the same way as VFXInfo_PS but keeps index and LOD as full ints, then
        /// copies the trail's start and end widths and its lifetime.
        /// </summary>
        public void Init(int index, TrailRenderer tr, Transform root)
        {
            this.index = index;
            this.lod = VFXInfo_Utils.ParseLOD(tr.transform, root);

            this.startWidth = tr.startWidth;
            this.endWidth = tr.endWidth;
            this.time = tr.time;
        }
    }
}
