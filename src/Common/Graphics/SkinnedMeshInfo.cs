/*
 * Holds bone palette data for a mesh that has both a skinned and a static renderer, and switches
 * which of the two is shown. Clone deep-copies the bone id arrays and shares the renderer
 * references. Save and Load use a flat binary layout: four header bytes, an Int32 entry count,
 * then each entry's bone ids through BinSerializer. The file and byte-array overloads wrap the
 * BinaryWriter and BinaryReader versions and log exceptions.
 */
namespace Common.Graphics
{
    using UnityEngine;
    using System;
    using System.IO;

    [Serializable]
    public struct SkinnedMeshBones
    {
        /// <summary>
        /// 存储的每个骨骼引用ID
        /// </summary>
        [SerializeField]
        public byte[] boneIds;

        /// <summary>
        /// 检查是否和boneWeight的索引是符合的
        /// </summary>
        /// <returns><c>true</c>, 符合
        /// <c>false</c>, 不符合.</returns>
        /// <param name="offset">Offset.</param>
        public bool IsSequenced(int offset = 0)
        {
            // A null array is never sequenced, and an empty one always is; e.g. offset 2 with
            // {2,3,4} returns true, while {2,4} returns false at the second entry.
            if (boneIds != null)
            {
                for (int i=0;i<boneIds.Length; ++i)
                {
                    if (boneIds[i] != offset++)
                        return false;
                }
                return true;
            }
            return false;
        }
    }


    [Serializable]
    public class SkinnedMeshInfo : System.ICloneable
    {
        public const string NodeName = "[SkinnedMeshInfo]";

        [SerializeField]
        public byte bonePaletteSize;

        [SerializeField]
        public byte boneNum;

        [SerializeField]
        public byte maxPaletteSize;

        [SerializeField]
        public byte maxVertexInfluences;

        [SerializeField]
        public SkinnedMeshBones[] bones;

        [SerializeField]
        public SkinnedMeshRenderer skinnedMeshRenderer;

        [SerializeField]
        public MeshRenderer staticMeshRenderer;        

        /// <summary>
        /// Not serialized and not copied by Clone, so a loaded or cloned object starts with the
        /// static mesh marked inactive.
        /// </summary>
        private bool enabled = false;

        public bool isSMeshActived { get { return enabled; } }

        #region concrl clone
        public object Clone()
        {
            SkinnedMeshInfo r = new SkinnedMeshInfo();
            r.bonePaletteSize = this.bonePaletteSize;
            r.boneNum = this.boneNum;
            r.maxPaletteSize = this.maxPaletteSize;
            r.maxVertexInfluences = this.maxVertexInfluences;

            r.skinnedMeshRenderer = this.skinnedMeshRenderer;
            r.staticMeshRenderer = this.staticMeshRenderer;

            if ( this.bones != null && this.bones.Length > 0)
            {
                r.bones = new SkinnedMeshBones[this.bones.Length];
                for(int i=0;i< this.bones.Length;i++)
                {
                    byte[] src = this.bones[i].boneIds;
                    // Null or empty id arrays stay null in the clone, so an empty array does not
                    // survive cloning; an empty bones array likewise leaves r.bones null.
                    if(src != null && src.Length > 0)
                    {
                        byte[] dest = new byte[src.Length];
                        r.bones[i].boneIds = dest;
                        System.Buffer.BlockCopy(src,0,dest,0,src.Length);
                    }
                }

            }
            return r;
        }
        #endregion

        #region save load
        public void Save(string filePath)
        {
            // Deleting first keeps a shorter new record from leaving old bytes past its end, since
            // OpenWrite does not truncate.
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
            try
            {
                using (FileStream fs = System.IO.File.OpenWrite(filePath))
                {
                    using (BinaryWriter w = new BinaryWriter(fs))
                    {
                        Save(w);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Failures are only logged, so the caller gets no sign that the file is missing or
                // partial.
                ULogFile.sharedInstance.LogException(e);
            }
        }
        /// <summary>
        /// 从文件加载mesh信息
        /// </summary>
        public bool Load(string filePath)
        {
            try
            {
                // A missing file returns false without logging anything.
                if (System.IO.File.Exists(filePath))
                {
                    using (FileStream fs = System.IO.File.OpenRead(filePath))
                    {
                        using (BinaryReader r = new BinaryReader(fs))
                        {
                            Load(r);
                        }
                    }
                    // Reached only when the whole read finished, because Load(BinaryReader)
                    // rethrows on error.
                    return true;
                }
            }
            catch (System.Exception e)
            {
                ULogFile.sharedInstance.LogException(e);
            }
            return false;
        }

        public void Save(BinaryWriter w)
        {
            try
            {
                w.Write(this.bonePaletteSize);
                w.Write(this.boneNum);
                w.Write(this.maxPaletteSize);
                w.Write(this.maxVertexInfluences);

                // A null bones array is written as count 0, which Load reads back as null.
                int boneSize = this.bones != null ? this.bones.Length : 0;
                w.Write(boneSize);
                if (boneSize > 0)
                {
                    for (int i = 0; i < this.bones.Length; i++)
                        BinSerializer.Write_Bytes(w, this.bones[i].boneIds);
                }
            }
            catch (System.Exception e)
            {
                // Errors are swallowed here, so the stream may hold a partial record.
                ULogFile.sharedInstance.LogException(e);
            }
        }

        public void Load(byte[] bytes)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    using (BinaryReader r = new BinaryReader(ms))
                    {
                        Load(r);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Load(BinaryReader) has already logged and rethrown, so the error is logged twice
                // and the caller is not told of it.
                ULogFile.sharedInstance.LogException(e);
            }
        }
        public void Load(System.IO.BinaryReader r)
        {
            try
            {
                // Read order must match Save(BinaryWriter) exactly.
                this.bonePaletteSize = r.ReadByte();
                this.boneNum = r.ReadByte();
                this.maxPaletteSize = r.ReadByte();
                this.maxVertexInfluences = r.ReadByte();

                int boneSize = r.ReadInt32();

                // bones is reset before reading. If a read throws partway, the header fields are
                // already overwritten and the entries read so far are kept; the error is passed on
                // so Load(string) reports failure.
                this.bones = null;
                if (boneSize > 0)
                {
                    this.bones = new SkinnedMeshBones[boneSize];
                    for (int i = 0; i < this.bones.Length; i++)
                        this.bones[i].boneIds = BinSerializer.Read_Bytes(r);
                }
            }
            catch (System.Exception e)
            {
                ULogFile.sharedInstance.LogException(e);
                throw;
            }

        }
        #endregion

        /// <summary>
        /// Turning on needs both renderers: the skinned one is hidden and the static one shown. Any
        /// other case shows the skinned renderer, hides the static one and clears the flag.
        /// </summary>
        public bool EnableSMesh(bool enable)
        {
            if (enable && skinnedMeshRenderer != null && staticMeshRenderer != null)
            {
                skinnedMeshRenderer.enabled = false;
                staticMeshRenderer.enabled = true;
                enabled = true;
                return true;
            }
            else
            {
                enabled = false;
                if (skinnedMeshRenderer  != null)
                    skinnedMeshRenderer.enabled = true;
                if (staticMeshRenderer != null)
                    staticMeshRenderer.enabled = false;
                // True when disabling was asked for; false when enabling failed because a renderer
                // is missing.
                return enabled == enable;
            }
        }
    }
}
