/*
 * Keeps fixed-size segments in a Stream: segment n starts at byte n * FSegmentSize and holds a
 * 12-byte TSegmentHeader followed by DataSize() data bytes. Deleted segments (iType 0) form a free
 * list through iPrior/iNext, which DeleteSegment keeps in ascending index order. The list head is
 * cached in iFirstFree and persisted in segment 0's iPrior. AddSegment reuses that head or
 * appends, and Pack cuts deleted segments off the tail. FPosition is the segment index used by
 * ReadSegment, WriteSegment, AddSegment and DeleteSegment, while header reads and writes take an
 * explicit index.
 */
using System;
using System.Text;
using System.IO;
using obdera.tools;

namespace vsegmCS
{
    /// <summary>
    /// Сегмент
    /// </summary>
    [Serializable()]
    public class TSegmentHeader
    {
        public int iType; // тип сегмента (0 - удален, 1 - нормальный, 255 - пустой)
        /// <summary>
        /// In working segments iPrior and iNext also serve as the list links used by
        /// TSegmListStream, and in segment 0 iPrior holds the index of the first free segment.
        /// </summary>
        public int iPrior; // указатель на предыдущий свободный или -1
        public int iNext; // указатель на следующий свободный или -1
        
        /// <summary>
        /// Three 4-byte ints: iType at byte 0, iPrior at 4 and iNext at 8. This is the layout
        /// WriteSegmentHeader and ReadSegmentHeader use.
        /// </summary>
        public static int GetSize()
        {
            return 12; 
        }
    }

    /// <summary>
    /// Эксепшн сегментного стрима
    /// </summary>
    public class ESegmStream : Exception
    {
        public ESegmStream(string s)
        : base(s) // Вызов конструктора базового класса.
        {
        }
    }
    /// <summary>
    /// Сегментированный Поток
    /// </summary>
    public class TSegmStream
    {
        // хранитель указателей для поиска свободных сегментов внутри стрима
        protected int iFirstFree;
        /// <summary>
        /// Bytes per segment, header included; DataSize() is this minus 12.
        /// </summary>
        private int FSegmentSize;
        /// <summary>
        /// Index of the current segment, not a byte offset. It is -1 until a segment exists, and
        /// after Clear or after Pack leaves no segments.
        /// </summary>
        private int FPosition; // позиция относительно начала стрима (общее кол-во = FSegmentSize)

        private System.IO.Stream FStream;

        private LogMessagesManager _log;

        /// <summary>
        /// Синхронизирует реальную позицию в стриме по текущей относительной
        /// </summary>
        protected void SyncPosition()
        {
            // The byte offset is index times segment size, e.g. segment 3 with 64-byte segments
            // starts at byte 192.
            FStream.Seek(FPosition * FSegmentSize, SeekOrigin.Begin);
        }
        /// <summary>
        /// Записывает заголовок сегмента
        /// </summary>
        /// <param name="header"></param>
        /// <param name="iPosition"></param>
        protected void WriteSegmentHeader(TSegmentHeader header, int iPosition)
        {
            int iSize = TSegmentHeader.GetSize();

            // Seeks by the given index rather than FPosition and leaves the stream right after the
            // header; AddSegment relies on that to write the data area next.
            FStream.Seek(iPosition * FSegmentSize, SeekOrigin.Begin);

            byte[] data = new byte[iSize];
            int i = 0;
            byte[] valueData = BitConverter.GetBytes(header.iType);
            for (int j = 0; j < valueData.Length; j++)
            {
                data[i] = valueData[j];
                i++;
            }

            // The offset is set explicitly so the three fields land at bytes 0, 4 and 8.
            i = 4;
            valueData = BitConverter.GetBytes(header.iPrior);
            for (int j = 0; j < valueData.Length; j++)
            {
                data[i] = valueData[j];
                i++;
            }

            i = 8;
            valueData = BitConverter.GetBytes(header.iNext);
            for (int j = 0; j < valueData.Length; j++)
            {
                data[i] = valueData[j];
                i++;
            }

            FStream.Write(data, 0, iSize);
        }
        /// <summary>
        /// Читает заголовок сегмента
        /// </summary>
        /// <param name="header"></param>
        /// <param name="iPosition"></param>
        protected void ReadSegmentHeader(TSegmentHeader header, int iPosition)
        {
            int iSize = TSegmentHeader.GetSize();

            FStream.Seek(iPosition * FSegmentSize, SeekOrigin.Begin);

            byte[] data = new byte[iSize];
            FStream.Read(data, 0, iSize);
            // Fields are decoded from the same offsets WriteSegmentHeader writes them to.
            header.iType = BitConverter.ToInt32(data, 0);
            header.iPrior = BitConverter.ToInt32(data, 4);
            header.iNext = BitConverter.ToInt32(data, 8);
        }

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="AStream"></param>
        /// <param name="ASegmentSize"></param>
        public TSegmStream(System.IO.Stream AStream, int ASegmentSize)
        {
            _log = new LogMessagesManager(typeof(TSegmStream));

            FStream = AStream;
            FSegmentSize = ASegmentSize;
            iFirstFree = -1;
            FPosition = -1;// -1 признак не установленной позиции
            // A stream shorter than one segment is treated as empty, with no free list and no
            // position, so the first AddSegment creates segment 0.
            if (FStream.Length >= FSegmentSize)
            {
                TSegmentHeader header = new TSegmentHeader();
                ReadSegmentHeader(header, 0);
                // The free-list head is restored from segment 0's iPrior.
                iFirstFree = header.iPrior;
                FPosition = 0;
            }
        }
        /// <summary>
        /// размер сегмента
        /// </summary>
        /// <returns></returns>
        public int SegmentSize()
        {
            return FSegmentSize;
        }
        /// <summary>
        /// размер стандартного куска данных в сегменте
        /// </summary>
        /// <returns></returns>
        public int DataSize()
        {
            return FSegmentSize - TSegmentHeader.GetSize();
        }
        /// <summary>
        /// геттер позиции
        /// </summary>
        /// <returns></returns>
        public int Position()
        {
            return FPosition;
        }
        /// <summary>
        /// сеттер позиции
        /// </summary>
        /// <param name="Value"></param>
        public void SetPosition(int Value)
        {
            // Valid indexes are 0 to SegmentCount()-1. Anything else is logged and raises
            // ESegmStream, so -1 can never be set here.
            if ((Value < 0) || (Value >= SegmentCount()))
            {
                _log.Error("TSegmStream::SetPosition : range check error");
                throw new ESegmStream("TSegmStream::SetPosition : range check error");
            }
            FPosition = Value;
        }
        /// <summary>
        /// геттер стрима
        /// </summary>
        /// <returns></returns>
        public System.IO.Stream Stream()
        {
            return FStream;
        }
        /// <summary>
        /// Читает из стрима размер одного сегмента
        /// </summary>
        /// <param name="buffer"></param>
        public void ReadSegment(byte[] buffer)
        {
            // Reads the whole segment, header included, into buffer from index 0. The buffer must
            // hold at least FSegmentSize bytes, and callers find the data starting at offset 12.
            SyncPosition();
            FStream.Read(buffer, 0, FSegmentSize);
        }

        /// <summary>
        /// Записывает в стрим размер одного сегмента
        /// </summary>
        /// <param name="buffer"></param>
        public void WriteSegment(byte[] buffer)
        {
            // Writes the full segment, so the header bytes in buffer replace the stored header;
            // callers normally pass a buffer filled by ReadSegment.
            SyncPosition();
            FStream.Write(buffer, 0, FSegmentSize);
        }

        // создает сегмент
        public void AddSegment()
        {
            TSegmentHeader header = new TSegmentHeader();
            // With no free segment the stream grows by one segment and the new last index becomes
            // current, e.g. 4 segments grow to 5 and FPosition becomes 4.
            if (iFirstFree == -1)
            {
                FStream.SetLength((SegmentCount() + 1) * FSegmentSize);
                FPosition = SegmentCount() - 1;
            }
            else
            {
                // Otherwise the free-list head is reused: it becomes current and its successor
                // becomes the new head.
                SetPosition(iFirstFree);

                ReadSegmentHeader(header, Position());
                iFirstFree = header.iNext;
                if (iFirstFree != -1)
                { // новый первый свободный теряет ссылку на занятый сегмент
                    ReadSegmentHeader(header, iFirstFree);
                    header.iPrior = -1;
                    WriteSegmentHeader(header, iFirstFree);
                }

                // Segment 0 stores the head persistently, so its header is rewritten with the new
                // iFirstFree.
                ReadSegmentHeader(header, 0);
                header.iPrior = iFirstFree;
                WriteSegmentHeader(header, 0);
            }

            // The new segment is working and unlinked; TSegmListStream.AddToEndOfList links it
            // into a list afterwards.
            header.iType = 1;
            header.iPrior = (Position() == 0) ? iFirstFree : -1; // у нулевого сегмента здесь хранится первый свободный
            header.iNext = -1;
            // The data area is zeroed and written right after the header, since WriteSegmentHeader
            // leaves the stream there.
            byte[] data = new byte[DataSize()];
            for (int i = 0; i < DataSize(); i++)
            {
                data[i] = 0;
            }
            WriteSegmentHeader(header, Position());
            FStream.Write(data, 0, DataSize());
            data = null;
        }

        // удаляет сегмент
        public void DeleteSegment()
        {
            // Requires a current segment; -1 or an out-of-range index is logged and raises
            // ESegmStream.
            if ((FPosition < 0) || (FPosition >= SegmentCount()))
            {
                _log.Error("TSegmStream::DeleteSegment : range check error");
                throw new ESegmStream("TSegmStream::DeleteSegment : range check error");
            }

            TSegmentHeader header = new TSegmentHeader();
            TSegmentHeader neighbourHeader = new TSegmentHeader();

            ReadSegmentHeader(header, Position());
            // Deleting an already deleted segment only logs and leaves the free list as it is.
            if (header.iType == 0)
            {
                _log.Error("TSegmStream::DeleteSegment : segment is already deleted");
                return;
            }

            // The segment becomes free with no links until its place in the free list is found.
            header.iType = 0;
            header.iPrior = -1;
            header.iNext = -1;
            if (iFirstFree == -1)
            {
                iFirstFree = Position();
            }
            else
            { // вставка удаленного сегмента в свободный список
                // Walks the ascending free list to find the insertion point. With free list 3→7
                // and current segment 5, iPrior becomes 3 and iNext becomes 7. With current
                // segment 1, iNext becomes 3 and iPrior stays -1.
                int curfree = iFirstFree;
                while (curfree > -1)
                {
                    if (FPosition < curfree)
                    {
                        header.iNext = curfree;
                        break;
                    }
                    else
                    {
                        header.iPrior = curfree;
                        ReadSegmentHeader(neighbourHeader, curfree);
                        curfree = neighbourHeader.iNext;
                    }
                }
            }

            WriteSegmentHeader(header, Position());

            // The neighbours found above are relinked to the current segment on both sides.
            if (header.iPrior != -1)
            {
                ReadSegmentHeader(neighbourHeader, header.iPrior);
                neighbourHeader.iNext = Position();
                WriteSegmentHeader(neighbourHeader, header.iPrior);
            }
            if (header.iNext != -1)
            {
                ReadSegmentHeader(neighbourHeader, header.iNext);
                neighbourHeader.iPrior = Position();
                WriteSegmentHeader(neighbourHeader, header.iNext);
            }
            // A segment placed before the old head becomes the new head and is saved in segment 0.
            // This also covers the empty-list case, where iFirstFree was just set to Position().
            if (Position() <= iFirstFree)
            {
                iFirstFree = Position();
                ReadSegmentHeader(header, 0);
                header.iPrior = iFirstFree;
                WriteSegmentHeader(header, 0);
            }
        }

        // геттер количества сегментов
        public int SegmentCount()
        {
            // Integer division, so a trailing partial segment is not counted.
            return (int)(FStream.Length / FSegmentSize);
        }

        // очищает стрим
        public void Clear()
        {
            // Truncates the stream to zero length, so the next AddSegment starts again at segment
            // 0.
            FStream.SetLength(0);
            iFirstFree = -1;
            FPosition = -1;// -1 признак не установленной позиции
        }

        /// <summary>
        /// Cuts deleted segments off the end of the stream; deleted segments in the middle stay on
        /// the free list. Because the list is ascending, the last segment's iPrior is the free
        /// segment just before it.
        /// </summary>
        public void Pack()
        {
            int curSegment = SegmentCount() - 1;
            TSegmentHeader header = new TSegmentHeader();

            // отсечение удаленных сегментов с конца стрима
            while (curSegment >= 0)
            {
                ReadSegmentHeader(header, curSegment);
                if (header.iType != 0)
                {
                    break;
                }
                int prior = header.iPrior;
                // The segment is removed by truncation before its predecessor is relinked.
                FStream.SetLength(curSegment * FSegmentSize);
                // No predecessor means the removed segment was the only free one left; reaching
                // segment 0 means the stream is now empty. In both cases the free list becomes
                // empty.
                if ((prior == -1) || (curSegment == 0))
                {
                    iFirstFree = -1;
                    break;
                }
                else
                {
                    // The previous free segment becomes the new tail. For example, with free list
                    // 4→8→9 in 10 segments, 9 and 8 are cut, 4 gets iNext -1, and 8 segments
                    // remain.
                    curSegment--;
                    ReadSegmentHeader(header, prior);
                    header.iNext = -1;
                    WriteSegmentHeader(header, prior);
                }
            }

            // Position resets to segment 0 when any segment remains, and segment 0's iPrior is
            // rewritten with the head, which may now be -1.
            FPosition = -1;// -1 признак не установленной позиции
            if (SegmentCount() > 0)
            {
                ReadSegmentHeader(header, 0);
                header.iPrior = iFirstFree;
                WriteSegmentHeader(header, 0);
                FPosition = 0;
            }
        }

        /// <summary>
        /// Проверяет является ли текущий сегмент рабочим
        /// </summary>
        /// <returns></returns>
        public bool IsWorkSegment()
        {
            TSegmentHeader header = new TSegmentHeader();
            // Reads the header at FPosition, so a current segment must be set.
            ReadSegmentHeader(header, FPosition);

            return header.iType != 0;
        }

        public void ShowIndexStat()
        {
            int iCur = Position(); // запомнили текущую позицию
            for (int i = 0; i < SegmentCount(); i++)
            {
                TSegmentHeader header = new TSegmentHeader();
                ReadSegmentHeader(header, i);
            }
            // The saved position is restored only if one was set, since SetPosition rejects -1.
            if (iCur >= 0)
            {
                SetPosition(iCur);
            }
        }
    }
}
