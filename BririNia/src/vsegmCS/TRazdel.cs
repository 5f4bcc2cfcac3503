using System;
using System.Collections.Generic;
using obdera.tools;

namespace vsegmCS
{
    /// <summary>
    /// Заголовок раздела
    /// </summary>
    [Serializable()]
    public class TRazdelTitle
    {
        public char Tip; // тип раздела
        public int ElementSize; // размер элемента раздела
        public int Count; // количество байт в разделе
        public int iFirstIndexSegment; // первый сегмент индекса раздела
        public int iWritePos; // размер записанных данных в раздел
        
        public string sName = new string((char)0, DefineConstants.RAZDEL_NAME_SIZE); // Название раздела
        /// <summary>
        /// размер заголовка раздела в тайтле
        /// </summary>
        /// <returns></returns>
        public static int GetSize()
        {
            return 40; 
        }
    }

    /// <summary>
    /// Заголовок сегментного файла
    /// </summary>
    [Serializable()]
    public class TSegmBaseTitle
    {
        public short Version; // версия файла
        public int RazdelCount; // количество разделов в файле

        public string sName = new string((char)0, DefineConstants.SEGM_BASE_NAME_SIZE); // Название базы(файла)
        public byte[] _padding1 = new byte[1]; // отступ в 1 байт
        public string ModifyDate = new string((char)0, DefineConstants.DATE_TEXT_SIZE); // дата-время посл. модификации

        public byte[] _padding2 = new byte[3]; // отступ в 3 байт
        /// <summary>
        /// размер заголовка сегментного файла в тайтле
        /// </summary>
        /// <returns></returns>
        public static int GetSize()
        {
            return 40;
        }
    }

    /// <summary>
    /// Раздел
    /// </summary>
    [Serializable()]
    public class TRazdel
    {
        protected List<int> FSegments;
        public string sName;
        public char Tip; // тип раздела
        public int ElementSize; // размер элемента раздела
        public int Count; // количество байт в разделе
        public int iPos; // текущая позиция. Показывает смещение в байтах до текущего элемента
        public int iWritePos; // размер записанных данных в раздел
        public int iFirstIndexSegment; // первый сегмент индекса раздела

        public int iLastSegment;
        public byte[] LastSegment;
        public bool bModifySegments;

        public TRazdel(int SegmentSize)
        {
            LastSegment = new byte[SegmentSize];
            sName = "";
            Tip = (char)0;
            ElementSize = Count = iPos = iWritePos = 0;
            iFirstIndexSegment = iLastSegment = -1;
            bModifySegments = false;
            FSegments = new List<int>();
        }
        public void Dispose()
        {
            LastSegment = null;
            FSegments = null;
        }
        /// <summary>
        /// Записывает текущий заголовок раздела в заданный
        /// </summary>
        /// <param name="title"></param>
        public void FillTitle(TRazdelTitle title)
        {
            title.sName = sName;
            title.Tip = Tip;
            title.ElementSize = ElementSize;
            title.Count = Count;
            title.iFirstIndexSegment = iFirstIndexSegment;
            title.iWritePos = iWritePos;
        }

        /// <summary>
        /// Переписывает paзмер раздела, тип данных, ...
        /// </summary>
        /// <param name="title"></param>
        public void ReadTitle(TRazdelTitle title)
        {
            sName = title.sName;
            Tip = title.Tip;
            ElementSize = title.ElementSize;
            Count = title.Count;
            iFirstIndexSegment = title.iFirstIndexSegment;
            iWritePos = title.iWritePos;
        }
        public void SetPosition(int Value)
        {
            iPos = Value;
        }

        public int Position()
        {
            return iPos;
        }
        /// <summary>
        /// свойство, возвращающее чистый номер блока, принимая во внимание количество сегментов
        /// </summary>
        /// <param name="iSegment"></param>
        /// <returns></returns>
        public int GetAbsoluteSegment(int iSegment)
        {
            return FSegments[iSegment];
        }

        public void AddSegment(int iAbsoluteSegment)
        {
            FSegments.Add(iAbsoluteSegment);
        }
        /// <summary>
        /// геттер массива сегментов блоков
        /// </summary>
        /// <returns></returns>
        public List<int> Segments()
        {
            return FSegments;
        }
        /// <summary>
        /// кол-во элементов раздела
        /// </summary>
        /// <returns></returns>
        public int ElementCount()
        {
            return Count / ElementSize;
        }
    }

    /// <summary>
    /// Эксепшн сегментной базы
    /// </summary>
    public class ESegmBase : Exception
    {
        public ESegmBase(string s)
        : base(s) // Вызов конструктора базового класса.
        {
        }
    }
}
