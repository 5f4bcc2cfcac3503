/*
 * Manages named sections stored as chains of fixed-size segments inside one stream, on top of
 * TSegmListStream's segment chaining. Segment 0 starts with a base title followed by an array of
 * section titles, and each section that holds data also owns an index chain listing its absolute
 * data segments in order. The constructor either parses this header through ReadHeader or starts
 * an empty base. Callers then pick an active section and set its iPos before calling Read, Write
 * or SetSize. Dispose must run last, because only WriteHeader persists titles and changed segment
 * lists. Each TRazdel caches its last loaded segment in LastSegment, and FindSegment keeps that
 * cache current.
 */
namespace vsegmCS
{
    using System;
    using System.IO;
    using obdera.tools;

    /// <summary>
    /// Sections are held in FRazdels in file order, and positions in that list are the indices used
    /// by Razdels(int), SetActiveRazdel and ActiveRazdelIndex.
    /// </summary>
    public class TSegmBase : TSegmListStream
    {
        /// <summary>
        /// Index into FRazdels used by every active-section operation. It is -1 when the base has
        /// no sections, and AddRazdel does not change it, so a section must be made active with
        /// SetActiveRazdel before use.
        /// </summary>
        private int FActiveRazdelIndex;
        private System.Collections.Generic.List<TRazdel> FRazdels;
        /// <summary>
        /// Kept as text in an 11-byte title field; it is set to the current short date only when a
        /// new base is created from an empty stream.
        /// </summary>
        public string ModifyDate;
        /// <summary>
        /// Stored in the first 19 bytes of the base title.
        /// </summary>
        public string sBaseName;
        private LogMessagesManager _log;

        /// <summary>
        /// Copies length bytes starting at startIndex into a new array; throws
        /// IndexOutOfRangeException if the range runs past the end of source.
        /// </summary>
        private byte[] GetRangeFromByteArray(byte[] source, int startIndex, int length)
        {
            byte[] range = new byte[length];
            int pos = 0;
            for (int i = startIndex; i < (startIndex + length); i++)
            {
                range[pos] = source[i];
                pos++;
            }
            return range;
        }

        /// <summary>
        /// Rebuilds FRazdels from the stream in three steps: the base title at offset 0 of segment
        /// 0, then RazdelCount section titles directly after it, then each section's list of data
        /// segments read from its own index chain. It appends to FRazdels without clearing it, so
        /// it must run only once, on a fresh object.
        /// </summary>
        protected void ReadHeader()
        {
            int sizeTitle = TSegmBaseTitle.GetSize();
            int iRazdelTitleSize = TRazdelTitle.GetSize();
            // Work buffer two segments long, passed to every ReadData call here.
            byte[] buffer = new byte[2 * SegmentSize()];
            TSegmBaseTitle baseTitle = new TSegmBaseTitle();
            byte[] titleData = new byte[sizeTitle];
            base.ReadData(0, 0, sizeTitle, titleData, buffer);
            // Title layout: name in bytes 0-18, one padding byte at 19, Int16 version at 20-21,
            // date text at 22-32, three padding bytes at 33-35, and the Int32 section count at
            // 36-39.
            baseTitle.sName = TConv.GetStringFromByteArray(this.GetRangeFromByteArray(titleData, 0, DefineConstants.SEGM_BASE_NAME_SIZE));
            baseTitle._padding1 = this.GetRangeFromByteArray(titleData, 0x13, 1);
            byte[] tempBitConvert = this.GetRangeFromByteArray(titleData, 20, 2);
            // The version is kept only in the local title; nothing compares it.
            baseTitle.Version = BitConverter.ToInt16(tempBitConvert, 0);
            baseTitle.ModifyDate = TConv.GetStringFromByteArray(this.GetRangeFromByteArray(titleData, 0x16, DefineConstants.DATE_TEXT_SIZE));
            baseTitle._padding2 = this.GetRangeFromByteArray(titleData, 0x21, 3);
            tempBitConvert = this.GetRangeFromByteArray(titleData, 0x24, 4);
            baseTitle.RazdelCount = BitConverter.ToInt32(tempBitConvert, 0);
            int iRazdelCount = baseTitle.RazdelCount;
            long streamLength = base.Stream().Length;
            // Rejects a negative count, or one whose titles could not fit in the stream after the
            // base title. The product is computed as long so that a huge count cannot overflow and
            // slip past the test.
            if (iRazdelCount < 0 || (long)iRazdelCount * iRazdelTitleSize > streamLength - sizeTitle)
            {
                throw new InvalidDataException("Invalid section count in header.");
            }
            this.sBaseName = baseTitle.sName;
            this.ModifyDate = baseTitle.ModifyDate;
            // Section titles form one contiguous array right after the base title and are read in
            // a single call.
            titleData = new byte[iRazdelCount * iRazdelTitleSize];
            base.ReadData(0, sizeTitle, iRazdelCount * iRazdelTitleSize, titleData, buffer);
            int i = 0;
            while (i < iRazdelCount)
            {
                byte[] razdelTitleData = this.GetRangeFromByteArray(titleData, i * iRazdelTitleSize, iRazdelTitleSize);
                TRazdelTitle title = new TRazdelTitle();
                // Section title layout: name in bytes 0-22, type as one byte at 23, then Int32
                // values for element size at 24, Count at 28, first index segment at 32 and write
                // position at 36, all in BitConverter's machine byte order.
                title.sName = TConv.GetStringFromByteArray(this.GetRangeFromByteArray(razdelTitleData, 0, DefineConstants.RAZDEL_NAME_SIZE));
                title.Tip = (char)razdelTitleData[0x17];
                tempBitConvert = this.GetRangeFromByteArray(razdelTitleData, 0x18, 4);
                title.ElementSize = BitConverter.ToInt32(tempBitConvert, 0);
                tempBitConvert = this.GetRangeFromByteArray(razdelTitleData, 0x1c, 4);
                title.Count = BitConverter.ToInt32(tempBitConvert, 0);
                tempBitConvert = this.GetRangeFromByteArray(razdelTitleData, 0x20, 4);
                title.iFirstIndexSegment = BitConverter.ToInt32(tempBitConvert, 0);
                tempBitConvert = this.GetRangeFromByteArray(razdelTitleData, 0x24, 4);
                title.iWritePos = BitConverter.ToInt32(tempBitConvert, 0);
                TRazdel razdel = new TRazdel(base.SegmentSize());
                razdel.ReadTitle(title);
                this.FRazdels.Add(razdel);
                i++;
            }
            titleData = null;
            i = 0;
            while (i < this.FRazdels.Count)
            {
                TRazdel itemRazdel = this.Razdels(i);
                // -1 marks a section with no index chain yet; its segment list stays empty.
                if (itemRazdel.iFirstIndexSegment != -1)
                {
                    int iPerSegment = this.DataSize();
                    if (itemRazdel.Count < 0)
                    {
                        throw new InvalidDataException("Invalid section size in header.");
                    }
                    // The number of data segments is Count rounded up to whole DataSize() blocks.
                    // For example, Count 1000 with a DataSize() of 500 gives 2 segments and 8
                    // bytes of index. The long arithmetic keeps a Count near int.MaxValue from
                    // overflowing.
                    long lSegmentIndexSize = ((long)itemRazdel.Count + iPerSegment - 1) / iPerSegment;
                    // The index cannot be larger than the whole stream, so a bigger value means a
                    // damaged header.
                    if (lSegmentIndexSize * 4 > streamLength)
                    {
                        throw new InvalidDataException("Invalid section size in header.");
                    }
                    int iSegmentIndexSize = (int)lSegmentIndexSize;
                    byte[] indexData = new byte[iSegmentIndexSize * 4];
                    // The index chain starts at iFirstIndexSegment and holds one Int32 absolute
                    // segment number per data segment, in section order.
                    base.ReadData(itemRazdel.iFirstIndexSegment, 0, iSegmentIndexSize * 4, indexData, buffer);
                    for (int j = 0; j < iSegmentIndexSize; j++)
                    {
                        byte[] indexBytes = this.GetRangeFromByteArray(indexData, j * 4, 4);
                        int iSegment = BitConverter.ToInt32(indexBytes, 0);
                        itemRazdel.Segments().Add(iSegment);
                    }
                    indexData = null;
                }
                i++;
            }
            buffer = null;
        }

        /// <summary>
        /// Serialises the in-memory tables back into ReadHeader's layout. Changed index chains are
        /// rewritten first, because that step sets iFirstIndexSegment, and the section titles
        /// written afterwards must carry the new value.
        /// </summary>
        protected void WriteHeader()
        {
            int sizeTitle = TSegmBaseTitle.GetSize();
            int iRazdelTitleSize = TRazdelTitle.GetSize();
            byte[] segmentIndexes;
            // One-segment work buffer, passed to every WriteData call here.
            byte[] buffer = new byte[base.SegmentSize()];
            TSegmBaseTitle baseTitle = new TSegmBaseTitle();
            bool modifySegments = false;
            // Gives a base with no segments one segment, so the title has a segment 0 to be
            // written into.
            if (base.SegmentCount() < 1)
            {
                base.AddNewList();
            }
            for (int i = 0; i < this.FRazdels.Count; i++)
            {
                TRazdel itemRazdel = this.Razdels(i);
                if (itemRazdel.bModifySegments)
                {
                    // Any existing index chain is freed before a fresh chain is allocated for the
                    // current list.
                    if (itemRazdel.iFirstIndexSegment != -1)
                    {
                        base.SetPosition(itemRazdel.iFirstIndexSegment);
                        base.DeleteList();
                    }
                    int iSegmentIndexSize = itemRazdel.Segments().Count;
                    base.AddNewList();
                    segmentIndexes = new byte[iSegmentIndexSize * 4];
                    for (int j = 0; j < iSegmentIndexSize; j++)
                    {
                        byte[] segmentIndex = BitConverter.GetBytes(itemRazdel.Segments()[j]);
                        for (int k = 0; k < segmentIndex.Length; k++)
                        {
                            segmentIndexes[(j * 4) + k] = segmentIndex[k];
                        }
                    }
                    // The position left after AddNewList is recorded as the section's new index
                    // start, and the list is written there.
                    itemRazdel.iFirstIndexSegment = base.Position();
                    base.WriteData(base.Position(), 0, iSegmentIndexSize * 4, segmentIndexes, buffer, ref modifySegments);
                    segmentIndexes = null;
                }
            }
            baseTitle.RazdelCount = this.FRazdels.Count;
            baseTitle.sName = this.sBaseName;
            baseTitle.ModifyDate = this.ModifyDate;
            // Always stamps the version constant, whatever version was read.
            baseTitle.Version = DefineConstants.SEGM_BASE_FILE_VERSION;
            // Fields are copied to the fixed offsets that ReadHeader expects, and bytes not
            // covered by a field stay zero from the new array.
            byte[] segmentTitle = new byte[sizeTitle];
            int titlepos = 0;
            byte[] src = TConv.GetByteArrayFromString(baseTitle.sName);
            for (int i = 0; i < src.Length; i++)
            {
                segmentTitle[titlepos] = src[i];
                titlepos++;
            }
            titlepos = 0x13;
            // Padding bytes come from the new TSegmBaseTitle, not from the bytes ReadHeader read.
            for (int i = 0; i < baseTitle._padding1.Length; i++)
            {
                segmentTitle[titlepos] = baseTitle._padding1[i];
                titlepos++;
            }
            titlepos = 20;
            byte[] tempBitConvert = BitConverter.GetBytes(baseTitle.Version);
            for (int i = 0; i < tempBitConvert.Length; i++)
            {
                segmentTitle[titlepos] = tempBitConvert[i];
                titlepos++;
            }
            titlepos = 0x16;
            src = TConv.GetByteArrayFromString(baseTitle.ModifyDate);
            for (int i = 0; i < src.Length; i++)
            {
                segmentTitle[titlepos] = src[i];
                titlepos++;
            }
            titlepos = 0x21;
            for (int i = 0; i < baseTitle._padding2.Length; i++)
            {
                segmentTitle[titlepos] = baseTitle._padding2[i];
                titlepos++;
            }
            titlepos = 0x24;
            tempBitConvert = BitConverter.GetBytes(baseTitle.RazdelCount);
            for (int i = 0; i < tempBitConvert.Length; i++)
            {
                segmentTitle[titlepos] = tempBitConvert[i];
                titlepos++;
            }
            // The base title goes to offset 0 of segment 0, and the section titles follow at
            // offset sizeTitle.
            base.WriteData(0, 0, segmentTitle.Length, segmentTitle, buffer, ref modifySegments);
            byte[] razdelTitles = new byte[this.RazdelCount * iRazdelTitleSize];
            for (int i = 0; i < this.RazdelCount; i++)
            {
                TRazdel itemRazdel = this.FRazdels[i];
                TRazdelTitle title = new TRazdelTitle();
                itemRazdel.FillTitle(title);
                byte[] razdelTitle = new byte[iRazdelTitleSize];
                titlepos = 0;
                src = TConv.GetByteArrayFromString(title.sName);
                for (int j = 0; j < src.Length; j++)
                {
                    razdelTitle[titlepos] = src[j];
                    titlepos++;
                }
                titlepos = 0x17;
                // BitConverter.GetBytes on a char yields two bytes. The second byte lands at
                // offset 24 and is overwritten by the element size written next, so this order
                // must be kept.
                byte[] tempByte = BitConverter.GetBytes(title.Tip);
                for (int j = 0; j < tempByte.Length; j++)
                {
                    razdelTitle[titlepos] = tempByte[j];
                    titlepos++;
                }
                titlepos = 0x18;
                byte[] tempInteger = BitConverter.GetBytes(title.ElementSize);
                for (int j = 0; j < tempInteger.Length; j++)
                {
                    razdelTitle[titlepos] = tempInteger[j];
                    titlepos++;
                }
                titlepos = 0x1c;
                tempInteger = BitConverter.GetBytes(title.Count);
                for (int j = 0; j < tempInteger.Length; j++)
                {
                    razdelTitle[titlepos] = tempInteger[j];
                    titlepos++;
                }
                titlepos = 0x20;
                tempInteger = BitConverter.GetBytes(title.iFirstIndexSegment);
                for (int j = 0; j < tempInteger.Length; j++)
                {
                    razdelTitle[titlepos] = tempInteger[j];
                    titlepos++;
                }
                titlepos = 0x24;
                tempInteger = BitConverter.GetBytes(title.iWritePos);
                for (int j = 0; j < tempInteger.Length; j++)
                {
                    razdelTitle[titlepos] = tempInteger[j];
                    titlepos++;
                }
                for (int j = 0; j < razdelTitle.Length; j++)
                {
                    razdelTitles[(i * iRazdelTitleSize) + j] = razdelTitle[j];
                }
            }
            base.WriteData(0, sizeTitle, this.RazdelCount * iRazdelTitleSize, razdelTitles, buffer, ref modifySegments);
            razdelTitles = null;
            buffer = null;
        }

        /// <summary>
        /// Number of 4-byte segment numbers that fit in one segment's data area; for example, 125
        /// for a DataSize() of 500.
        /// </summary>
        private int IndexPerSegment()
        {
            return (this.DataSize() / 4);
        }

        /// <summary>
        /// Positions the base stream on the absolute segment for the section-relative number
        /// iSegment. When that segment differs from iLastSegment, it is read into
        /// razdel.LastSegment with ReadSegment. Read and Write pass LastSegment to ReadData and
        /// WriteData, so they depend on it matching the current position.
        /// </summary>
        public void FindSegment(TRazdel razdel, int iSegment)
        {
            int iAbsSegment = razdel.GetAbsoluteSegment(iSegment);
            base.SetPosition(iAbsSegment);
            if (iAbsSegment != razdel.iLastSegment)
            {
                base.ReadSegment(razdel.LastSegment);
                razdel.iLastSegment = iAbsSegment;
            }
        }

        /// <summary>
        /// Extends the section's segment list with segments the chain gained during a write. An
        /// empty list is first seeded with the chain start when writing began at segment 0. The
        /// method then positions on the last listed segment and follows Next() to the chain's end,
        /// adding each position. It sets bModifySegments so that WriteHeader rewrites the index
        /// chain.
        /// </summary>
        public void UpdateSegmentList(TRazdel razdel, int iSegment, int iAbsSegmentFrom)
        {
            if ((razdel.Segments().Count == 0) && (iSegment == 0))
            {
                razdel.Segments().Add(iAbsSegmentFrom);
            }
            this.FindSegment(razdel, razdel.Segments().Count - 1);
            while (base.Next())
            {
                int position = base.Position();
                razdel.Segments().Add(position);
            }
            razdel.bModifySegments = true;
        }

        /// <summary>
        /// An empty stream becomes a new base with one segment allocated for the header and a blank
        /// name. Any other stream is parsed by ReadHeader, which throws InvalidDataException on an
        /// impossible section count or size.
        /// </summary>
        public TSegmBase(Stream AStream) : base(AStream, 0x200)
        {
            this.FRazdels = new System.Collections.Generic.List<TRazdel>();
            if (AStream.Length > 0L)
            {
                this.ReadHeader();
            }
            else
            {
                base.AddNewList();
                this.sBaseName = "";
                this.ModifyDate = DateTime.Now.ToShortDateString();
            }
            // The first section becomes active when any were loaded; otherwise no section is
            // active.
            this.FActiveRazdelIndex = -1;
            if (this.FRazdels.Count > 0)
            {
                this.FActiveRazdelIndex = 0;
            }
            _log = new LogMessagesManager(typeof(TSegmBase));
        }

        /// <summary>
        /// Writes the header and closes the stream; titles and changed segment lists reach the file
        /// only here. The object cannot be used afterwards because FRazdels becomes null.
        /// </summary>
        public void Dispose()
        {
            this.WriteHeader();
            this.FRazdels = null;
            base.Stream().Close();
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside FRazdels.
        /// </summary>
        public TRazdel Razdels(int index)
        {
            return this.FRazdels[index];
        }

        /// <summary>
        /// Returns null rather than throwing when no section matches.
        /// </summary>
        public TRazdel Razdels(string sName)
        {
            int i = this.RazdelIndex(sName);
            if (i >= 0)
            {
                return this.Razdels(i);
            }
            return null;
        }

        /// <summary>
        /// Stores the index without checking it; a bad index fails later, in ActiveRazdel.
        /// </summary>
        public void SetActiveRazdel(int index)
        {
            this.FActiveRazdelIndex = index;
        }

        /// <summary>
        /// Leaves the active section unchanged when the name is not found.
        /// </summary>
        public void SetActiveRazdel(string sName)
        {
            int i = this.RazdelIndex(sName);
            if (i >= 0)
            {
                this.FActiveRazdelIndex = i;
            }
        }

        /// <summary>
        /// Both accessors throw when the active index is -1 or past the end. The setter replaces
        /// the list entry itself.
        /// </summary>
        public TRazdel ActiveRazdel
        {
            get
            {
                return this.Razdels(this.FActiveRazdelIndex);
            }
            set
            {
                this.FRazdels[this.FActiveRazdelIndex] = value;
            }
        }

        public int ActiveRazdelIndex
        {
            get
            {
                return this.FActiveRazdelIndex;
            }
        }

        public int RazdelCount
        {
            get
            {
                return this.FRazdels.Count;
            }
        }

        /// <summary>
        /// Compares names after removing NUL characters and then whitespace from both ends of each
        /// name. The comparison is exact and case-sensitive, and the first match wins. For example,
        /// a stored "DATA\0\0" matches " DATA ".
        /// </summary>
        public int RazdelIndex(string sName)
        {
            sName = sName.Trim(new char[1]).Trim();
            for (int i = 0; i < this.FRazdels.Count; i++)
            {
                TRazdel razdel = this.FRazdels[i];
                if (razdel.sName.Trim(new char[1]).Trim() == sName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes count bytes from buffer into the active section at byte offset iPos. It then
        /// moves iPos and iWritePos past the written bytes and raises Count if the write went
        /// beyond it. Exceptions inside the write are logged and thrown on to the caller.
        /// </summary>
        public void Write(byte[] buffer, int count)
        {
            TRazdel razdel = this.ActiveRazdel;
            bool modifySegments = false;
            bool modifyHeader = false;

            try
            {
                int iSegment = 0;
                int iSegmentOffset = 0;
                if (count > 0)
                {
                    // An empty section starts a new chain and always writes from offset 0,
                    // whatever iPos held.
                    if (razdel.Count == 0)
                    {
                        base.AddNewList();
                        razdel.iPos = 0;
                        modifyHeader = true;
                    }
                    else
                    {
                        // Subtracting 1 lets a position on a segment boundary continue the
                        // previous segment at its end. With DataSize() 500, iPos 500 gives segment
                        // 0 at offset 500 and iPos 501 gives segment 1 at offset 1. iPos 0 gives
                        // segment 0 at offset 0, because integer division truncates toward zero.
                        iSegment = (razdel.iPos - 1) / this.DataSize();
                        iSegmentOffset = razdel.iPos - (iSegment * this.DataSize());
                        this.FindSegment(razdel, iSegment);
                    }
                    // Kept as the chain start in case UpdateSegmentList must seed an empty list.
                    int iAbsSegmentFrom = base.Position();
                    base.WriteData(base.Position(), iSegmentOffset, count, buffer, razdel.LastSegment, ref modifySegments);
                    razdel.iPos += count;
                    razdel.iWritePos = razdel.iPos;
                    // Records the segment WriteData finished on, so a later FindSegment on that
                    // segment does not reload LastSegment.
                    razdel.iLastSegment = base.Position();
                    if (razdel.Count < razdel.iPos)
                    {
                        razdel.Count = razdel.iPos;
                    }
                    // The segment list is refreshed here after a write that opened a new chain or
                    // ran on into further segments (WriteData sets modifySegments then).
                    if (modifySegments | modifyHeader)
                    {
                        this.UpdateSegmentList(razdel, iSegment, iAbsSegmentFrom);
                    }
                }
            }
            catch (Exception e)
            {
                if (razdel != null)
                {
                    _log.Error(e, "TSegmBase::Write: Раздел="+razdel.sName);
                }
                else
                {
                    _log.Error(e, "");
                }
                throw;
            }
        }

        /// <summary>
        /// Copies count bytes of the active section, starting at iPos, into buffer. Unlike Write,
        /// it does not advance iPos. An exception, such as a read beyond the listed segments,
        /// reaches the caller.
        /// </summary>
        public void Read(byte[] buffer, int count)
        {
            TRazdel razdel = this.ActiveRazdel;
            try
            {
                int iSegment;
                int iSegmentOffset;
                if (count > 0)
                {
                    // No -1 adjustment here, because reading starts at byte iPos itself. With
                    // DataSize() 500, iPos 500 maps to segment 1 at offset 0.
                    iSegment = razdel.iPos / this.DataSize();
                    iSegmentOffset = razdel.iPos - (iSegment * this.DataSize());
                    this.FindSegment(razdel, iSegment);
                    base.ReadData(base.Position(), iSegmentOffset, count, buffer, razdel.LastSegment, false);
                    razdel.iLastSegment = base.Position();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Установка размера активного раздела;
        /// при увеличении раздел дополняется нулями
        /// </summary>
        /// <param name="Value"></param>
        public void SetSize(int Value)
        {
            // Shrinking only lowers Count and the two positions. Segments are freed only when the
            // new size is 0, which deletes the whole chain and empties the list.
            TRazdel razdel = this.ActiveRazdel;
            if (Value < razdel.Count)
            {
                razdel.Count = Value;
                if (razdel.Count == 0)
                {
                    this.FindSegment(razdel, 0);
                    base.DeleteList();
                    razdel.Segments().Clear();
                    razdel.iPos = razdel.iWritePos = 0;
                    razdel.bModifySegments = true;
                }
                else
                {
                    razdel.iPos = razdel.iWritePos = razdel.Count;
                }
            }
            else
            {
                // Growing appends the zeros through Write from the old end, which also leaves iPos
                // and iWritePos at the new end. An equal size just moves both positions to the
                // end.
                razdel.iPos = razdel.iWritePos = razdel.Count;
                int delta = Value - razdel.Count;
                if (delta > 0)
                {
                    byte[] destinationArray = new byte[delta];
                    for (int i = 0; i < delta; i++)
                    {
                        destinationArray[i] = 0;
                    }
                    this.Write(destinationArray, delta);
                }
            }
        }

        public void ClearRazdel()
        {
            this.SetSize(0);
        }

        public void Clear()
        {
            // Each section is cleared by making it active in turn, then the index that was active
            // before is restored.
            int savedActiveIndex = this.ActiveRazdelIndex;
            for (int i = 0; i < this.FRazdels.Count; i++)
            {
                this.SetActiveRazdel(i);
                this.ClearRazdel();
            }
            this.SetActiveRazdel(savedActiveIndex);
        }

        /// <summary>
        /// Appends a section description in memory only. The new section does not become active,
        /// and nothing reaches the file until WriteHeader runs.
        /// </summary>
        public void AddRazdel(string sName, char Tip, int ElemSize)
        {
            TRazdel item = new TRazdel(base.SegmentSize());
            item.sName = sName;
            item.Tip = Tip;
            item.ElementSize = ElemSize;
            this.FRazdels.Add(item);
        }

        /// <summary>
        /// Empties the active section, frees its index chain and removes it from the list. The
        /// active index is not changed, so it then refers to the following section, or past the
        /// end if the last section was removed.
        /// </summary>
        public void DeleteRazdel()
        {
            this.ClearRazdel();
            if (this.ActiveRazdel.iFirstIndexSegment != -1)
            {
                base.SetPosition(this.ActiveRazdel.iFirstIndexSegment);
                base.DeleteList();
            }
            this.ActiveRazdel = null;
            this.FRazdels.RemoveAt(this.ActiveRazdelIndex);
        }

        /// <summary>
        /// Puts iPos at Count so that the next Write appends.
        /// </summary>
        public void SeekEnd()
        {
            TRazdel razdel = this.ActiveRazdel;
            razdel.iPos = razdel.Count;
        }

        /// <summary>
        /// Checks that following the chain from the section's first segment visits the listed
        /// segments in order. Returns false if the chain ends early or reaches a different segment,
        /// and true for an empty list. Chain segments beyond the end of the list are not examined.
        /// </summary>
        public bool VerifyLinks()
        {
            TRazdel razdel = this.ActiveRazdel;
            if (razdel.Segments().Count > 0)
            {
                int iAbsSegment = razdel.GetAbsoluteSegment(0);
                base.SetPosition(iAbsSegment);
                for (int i = 1; i < razdel.Segments().Count; i++)
                {
                    if (!base.Next())
                    {
                        return false;
                    }
                    if (base.Position() != razdel.GetAbsoluteSegment(i))
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }
    }
}
