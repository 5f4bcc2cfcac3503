using System;
using System.IO;
using obdera.tools;


namespace vsegmCS
{
    /// <summary>
    /// Эксепшн сегментного списочного стрима
    /// </summary>
    public class ESegmListStream : Exception
    {
        public ESegmListStream(string s)
        : base(s) // Вызов конструктора базового класса.
        {
        }
    }
    /// <summary>
    /// Сегментный списочный Поток
    /// </summary>
    public class TSegmListStream : TSegmStream
    {
        // для отладки
        public long WriteTime;
        public long ReadTime;

        private LogMessagesManager _log;

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="AStream"></param>
        /// <param name="SegmentSize"></param>
        public TSegmListStream(System.IO.Stream AStream, int SegmentSize)
            : base(AStream, SegmentSize)
        {
            WriteTime = ReadTime = 0;
            _log = new LogMessagesManager(typeof(TSegmListStream));
        }
        /// <summary>
        /// Следующий сегмент
        /// </summary>
        /// <returns></returns>
        public bool Next()
        {
            TSegmentHeader header = new TSegmentHeader();
            ReadSegmentHeader(header, Position());
            if (header.iNext == -1)
            {
                return false;
            }
            else
            {
                SetPosition(header.iNext);
                return true;
            }
        }
        /// <summary>
        /// Предыдущий сегмент
        /// </summary>
        /// <returns></returns>
        public bool Prior()
        {
            TSegmentHeader header = new TSegmentHeader();
            ReadSegmentHeader(header, Position());
            if ((header.iPrior == -1) || (Position() == 0))
            {
                return false;
            }
            else
            {
                SetPosition(header.iPrior);
                return true;
            }
        }
        /// <summary>
        /// проверка, последний ли это сегмент
        /// </summary>
        /// <returns></returns>
        public bool IsLast()
        {
            TSegmentHeader header = new TSegmentHeader();
            ReadSegmentHeader(header, Position());

            return header.iNext == -1;
        }
        /// <summary>
        /// проверка, первый ли это сегмент
        /// </summary>
        /// <returns></returns>
        public bool IsFirst()
        {
            TSegmentHeader header = new TSegmentHeader();
            ReadSegmentHeader(header, Position());

            return (header.iPrior == -1) || (Position() == 0);
        }
        /// <summary>
        /// последний равно текущий
        /// </summary>
        public void Last()
        {
            while (Next())
            {
            }
        }
        /// <summary>
        /// первый равно текущий
        /// </summary>
        public void First()
        {
            while (Prior())
            {
            }
        }
        /// <summary>
        /// создает список
        /// </summary>
        public void AddNewList()
        {
            AddSegment();
        }
        /// <summary>
        /// добавляет данные в конец списка
        /// </summary>
        public void AddToEndOfList()
        {
            if (Position() == -1)
            {// если нет данных - просто добавим
                AddSegment();
            }
            else
            {
                if (!IsWorkSegment())
                {
                    _log.Error("попытка добавления в список, началом кот. является удаленный сегмент");
                }

                Last();
                int iPrev = Position(); // номер последнего сегмента
                TSegmentHeader prevheader = new TSegmentHeader();
                TSegmentHeader curheader = new TSegmentHeader();
                ReadSegmentHeader(prevheader, Position());
                AddSegment(); // позиционируемся на новом сегменте
                                // проставляем заголовки
                prevheader.iNext = Position();
                WriteSegmentHeader(prevheader, iPrev);

                curheader.iType = 1;
                curheader.iNext = -1;
                curheader.iPrior = iPrev;
                WriteSegmentHeader(curheader, Position());
            }
        }
        /// <summary>
        /// удаляет текущий список
        /// +всех перестраивает успешных и позиционирует ближе к корню
        /// </summary>
        public void Delete()
        {
            if (Position() == 0)
            {
                _log.Error("попытка удаления нулевого сегмента");
            }

            TSegmentHeader header = new TSegmentHeader();
            TSegmentHeader neighbourHeader = new TSegmentHeader();
            ReadSegmentHeader(header, Position());
            if (header.iType == 0)
            {
                _log.Error("попытка удаления уже удаленного сегмента");
                return;
            }

            if (header.iPrior != -1)
            {
                ReadSegmentHeader(neighbourHeader, header.iPrior);
                neighbourHeader.iNext = header.iNext;
                WriteSegmentHeader(neighbourHeader, header.iPrior);
            }
            if (header.iNext != -1)
            {
                ReadSegmentHeader(neighbourHeader, header.iNext);
                neighbourHeader.iPrior = header.iPrior;
                WriteSegmentHeader(neighbourHeader, header.iNext);
            }
            DeleteSegment();

            if (header.iNext != -1)
            {
                SetPosition(header.iNext);
            }
            else if (header.iPrior != -1)
            {
                SetPosition(header.iPrior);
            }
        }
        /// <summary>
        /// удаляет всю цепочку целиком
        /// </summary>
        public void DeleteList()
        {
            First();
            while (IsWorkSegment())
            {
                Delete();
            }
        }

        /// <summary>
        /// Ридер
        /// </summary>
        /// <param name="iSegment"></param>
        /// <param name="iOffset"></param>
        /// <param name="Count"></param>
        /// <param name="buf"></param>
        /// <param name="SegmentBuffer"></param>
        public void ReadData(int iSegment, int iOffset, int Count, byte[] buf, byte[] SegmentBuffer)
        {
            ReadData(iSegment, iOffset, Count, buf, SegmentBuffer, true);
        }

        /// <summary>
        /// Ридер
        /// </summary>
        /// <param name="iSegment"></param>
        /// <param name="iOffset"></param>
        /// <param name="Count"></param>
        /// <param name="buf"></param>
        /// <param name="SegmentBuffer"></param>
        public void ReadData(int iSegment, int iOffset, int Count, byte[] buf, byte[] SegmentBuffer, bool bReadFirstSegment)
        {
            long dwStart = DateTime.Now.Ticks;
            int iCur = 0; // смещение в буфере для чтения данных
            int iSegmentHeaderSize = TSegmentHeader.GetSize();

            SetPosition(iSegment);

            while (Count > 0)
            {
                if (bReadFirstSegment)
                {
                    ReadSegment(SegmentBuffer);// читаем сегмент
                }
                bReadFirstSegment = true;

                int iSegCount = DataSize() - iOffset;//кол-во байт данных в сегменте за вычетом смещения в нем
                if (iSegCount > Count)
                {
                    iSegCount = Count;
                }
                // переносим данные из одного буфера в другой
                Array.Copy(SegmentBuffer, (iSegmentHeaderSize + iOffset), buf, iCur, iSegCount);

                iCur += iSegCount;
                Count -= iSegCount;

                if (Count > 0)
                {
                    Next(); // переходим к новому сегменту
                    iOffset = 0;
                }
            }

            ReadTime += (DateTime.Now.Ticks - dwStart);

            return;
        }

        /// <summary>
        /// Врайтер
        /// </summary>
        /// <param name="iSegment"></param>
        /// <param name="iOffset"></param>
        /// <param name="Count"></param>
        /// <param name="buf"></param>
        /// <param name="SegmentBuffer"></param>
        public void WriteData(int iSegment, int iOffset, int Count, byte[] buf, byte[] SegmentBuffer, ref bool bPossibleSegmentsAdded)
        {
            if (buf.Length < Count)
            {
                // creates copy to avoid calling Array.Copy
                byte[] tmpBuf = new byte[Count];
                for (int i = 0; i < buf.Length; ++i)
                {
                    tmpBuf[i] = buf[i];
                }
                for (int i = buf.Length; i < Count; ++i)
                {
                    tmpBuf[i] = 0;
                }
                buf = tmpBuf;
            }

            long dwStart = DateTime.Now.Ticks;
            int iCur = 0; // смещение в буфере данных
            int iSegmentHeaderSize = TSegmentHeader.GetSize();

            SetPosition(iSegment);

            while (Count > 0)
            {
                ReadSegment(SegmentBuffer);// читаем сегмент

                int iSegCount = DataSize() - iOffset;//кол-во байт данных в сегменте за вычетом смещения в нем
                if (iSegCount > Count)
                {
                    iSegCount = Count;
                }
                // переносим данные из одного буфера в другой
                Array.Copy(buf, iCur, SegmentBuffer, (iSegmentHeaderSize + iOffset), iSegCount);

                iCur += iSegCount;
                Count -= iSegCount;

                WriteSegment(SegmentBuffer);

                if (Count > 0)
                {
                    bPossibleSegmentsAdded = true;
                    if (Next() == false)
                    {
                        AddToEndOfList(); // переходим к новому сегменту
                    }
                    iOffset = 0;
                }
            }

            WriteTime += DateTime.Now.Ticks - dwStart;

            return;
        }
    }
}
