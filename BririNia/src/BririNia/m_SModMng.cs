using System.Collections.Generic;
using System.Linq;
using s_utils = obdera.spm.utils.bazUtils;
using System.Collections;

namespace BririNia
{
	/// <summary> Класс описывающий менеджер структурных моделей </summary>
	/// <see cref="m_ElemAlgBase"/>
	/// <see cref="m_SVisMng"/>
	[System.Serializable]
	public class m_SModMng
	{
		/// <summary> Основной массив всех структурных моделей, включая временные </summary>
		/// <remarks> Предназначен как для хранения так и для переноса в другие слои, так как класс является Serializable </remarks>
		public List<OPSTRM> spm_opstrm {get;set;}

		/// <summary> Cтроки-флаги удалённых(для записи, загрузка при reoplen) или сохранённых временных(для записи, загрузка при opclose и reoplen)</summary>
		/// <remarks> Инициализация в Конструкторе </remarks>
		/// <remarks> Главное только установить True или False, Null не нужен </remarks>
		/// <remarks> Если удалённая структурная модель существует, то нужно загрузить </remarks>
		/// <remarks> Сначала устанавливается при создании структурной модели, а потом только изменяется</remarks>
		public List<bool> deleted {get;set;}

		/// <summary> Cтроки-флаги добавленных(для записи, загрузка при opclose и reoplen)</summary>
		/// <remarks> Инициализация в Конструкторе </remarks>
		/// <remarks> Сначала устанавливается при создании структурной модели, а потом только изменяется</remarks>
		public List<bool> added {get;set;}

		/// <summary> Cтроки-флаги модифицированных(изменение метки стреуктурной модели)(для записи, загрузка при opclose и reoplen)</summary>
		/// <remarks> Инициализация в Конструкторе </remarks>
		/// <remarks> Сначала устанавливается при создании структурной модели, а потом только изменяется</remarks>
		public List<bool> modified {get;set;}

		/// <summary> Словарь типов системных характеристик </summary>
		/// <remarks> [SMOD_ID, List(unordered) of int (element id / property id) (1, 2, 3)] </remarks>
		/// <see cref="Callbacasts.e_needed_elem_tsep_list_delegate"/>
		/// <see cref="Callbacasts.e_needed_prop_tsep_list_delegate"/>
		/// <see cref="Callbacasts.e_needed_link_tsep_list_delegate"/>
		/// <remarks> Инициализация в Конструкторе </remarks>
		/// <remarks> Может быть пустым если нет системных характеристик для записи, но должен быть всегда для временной модели </remarks>
		public Dictionary<int, List<int>> smod_tsep {get;set;}

		/// <summary> Словарь количественных характеристик </summary>
		/// <remarks> [SMOD_ID, List(unordered) of int (element id / property id) (1, 2, 3)] </remarks>
		/// <see cref="Callbacasts.e_needed_elem_para_list_delegate"/>
		/// <see cref="Callbacasts.e_needed_prop_para_list_delegate"/>
		/// <see cref="Callbacasts.e_needed_link_para_list_delegate"/> 
		/// <remarks> Инициализация в Конструкторе </remarks>
		/// <remarks> Может быть пустым если нет системных характеристик для записи, но должен быть всегда для временной модели </remarks>
		public Dictionary<int, List<int>> smod_para {get;set;}
		
		/// <summary> Словарь свойств элементов/федератов -- список контуров</summary>
		/// <remarks> [SMOD_ID, [STR_ELEM_ID, List(unordered) of STR_KONT_ID]]</remarks>
		/// <example> [6, [[SMOD_ID, [2, [1, 2, 3] ], [3, [1, 2] ] ] ] ] </example>
		/// <remarks> Инициализация в Конструкторе </remarks>
		/// <remarks> Может быть пустым если нет свойств для записи, но должен быть всегда для временной модели </remarks>
		/// <remarks> ELEM это так же федераты! </remarks>
		public Dictionary<int, Dictionary<string, List<string>>> justSMod_matr_prop {get;set;}

		public Dictionary<int, Dictionary<string, List<string>>> justNotSMod_matr_prop {get;set;}
		public Dictionary<int, Dictionary<string, List<string>>> smod_matr_prop {get;set;}
		/// <summary> Словарь графов элементов/федератов -- список смежных элементов/федератов</summary>
		/// <remarks> [SMOD_ID, [STR_ELEM_ID, List(unordered) of STR_ELEM_ID]]</remarks>
		/// <example> [6, [[SMOD_ID, [2, [1, 2, 3] ], [3, [1, 2] ] ] ] ] </example>
		/// <remarks> Инициализация в Конструкторе </remarks>
		/// <remarks> Может быть пустым если нет свойств для записи, но должен быть всегда для временной модели </remarks>
		/// <remarks> ELEM это так же федераты! </remarks>
		public Dictionary<int, Dictionary<string, List<string>>> smod_matr_graf {get;set;}

		public int urgent_level { get;set; } = 0;

		// Конструктор для реализации SerializationBinder
		/// <remarks> Инициализация всех полей-контейнеров </remarks>
		public m_SModMng()
		{
			spm_opstrm =  new List<OPSTRM>();
			spm_opstrm.Add(new OPSTRM());
			deleted =  new List<bool>();
			deleted.Add(false);
			modified =  new List<bool>();
			modified.Add(false);
			added =  new List<bool>();
			added.Add(false);
			
			smod_tsep = new Dictionary<int, List<int>>();
			smod_tsep.Add(0, new List<int>() );
			smod_para = new Dictionary<int, List<int>>();
			smod_para.Add(0, new List<int>() );
			smod_matr_prop = new Dictionary<int, Dictionary<string, List<string> >>();
			smod_matr_prop.Add(0, new Dictionary<string, List<string> >() );
			justSMod_matr_prop = new Dictionary<int, Dictionary<string, List<string> >>();
			justSMod_matr_prop.Add(0, new Dictionary<string, List<string> >() );
			justNotSMod_matr_prop = new Dictionary<int, Dictionary<string, List<string> >>();
			justNotSMod_matr_prop.Add(0, new Dictionary<string, List<string> >() );
			smod_matr_graf = new Dictionary<int, Dictionary<string, List<string> >>();
			smod_matr_graf.Add(0, new Dictionary<string, List<string> >() );

			urgent_level = 0;
		}

		public void SetMessageUrgentLevel(int level)
		{
			urgent_level = level;
		}

		private void Message(string message_text, int message_urgent_level)
		{
			if (eWantToSay != null && message_urgent_level <= urgent_level)
			{
				eWantToSay("[" + message_urgent_level + "] " + message_text);
			}
		}
		
		/// <summary> Возвращает указатель на интерфейс структурной модели по index (nomer po poryadky) </summary>
		public i_SMod GetSMod(int id)
		{
			i_SMod res = null;

			if ( (id >= 0) && (id < spm_opstrm.Count))
			{
				res = new i_SMod(id, spm_opstrm, smod_tsep, smod_para, smod_matr_prop, justSMod_matr_prop, justNotSMod_matr_prop, smod_matr_graf, added, deleted, modified);
			}

			return res;
		}

		/// <summary> Function to reserve a datafield for the Structural Model </summary>
		/// <returns> ID of the reserved struct SModel </returns>
		/// <see cref=" _CreateSMod(string smod_type_name)"/>
		/// <remarks> Set an empty structural model with type = GRM </remarks>
		public int CreateSMod()
		{
			// Skip the only smod tempory which takes the [0] number
			return _CreateSMod("GRM");
		}
		/// <summary> Function to reserve a datafield for the Structural Model </summary>
		/// <returns> ID of the reserved structural model in the manager. </returns>
		/// <see cref="_CreateSMod(string smod_type_name)"/>
		/// <remarks> Set an empty structural model with type = user's type </remarks>
		public int CreateSMod(string smod_type_name)
		{
			return _CreateSMod(smod_type_name);
		}
		/// <summary> Main function to reserve a datafield for the Structural Model. Invoked in CreateSMod wrappers. </summary>
		/// <param name="smod_type_name"> Text name which represent the Structural Model type. </param>
		/// <returns> ID of the reserved struct SModel </returns>
		/// <see cref="CreateSMod()"/>
		/// <see cref="CreateSMod(string smod_type_name)"/>
		private int _CreateSMod(string smod_type_name)
		{
			int tsep_start_ad = 0;
			int new_smod_id;
			OPSTRM new_smod;

			for (int i = 0; i < spm_opstrm.Count; i++)
			{
				if ( (spm_opstrm[i].adtsep + spm_opstrm[i].dltsep) > tsep_start_ad)
				{
					tsep_start_ad = (spm_opstrm[i].adtsep + spm_opstrm[i].dltsep+1);
				}
			}
			if (tsep_start_ad == 0)
			{
				tsep_start_ad = 1;
			}

			new_smod_id = spm_opstrm.Count;

			new_smod = new OPSTRM();
			new_smod.adgras = 0;
			new_smod.adkon = 0;
			new_smod.adpar = 0;
			new_smod.adsmod = 0;
			new_smod.adtsep = tsep_start_ad;
			new_smod.dlgras = 0;
			new_smod.dlpara = 0;
			new_smod.dlsmod = 0;
			new_smod.dltsep = 0;
			new_smod.kwkon = 0;
			new_smod.ngkon = 0;
			new_smod.tpsmod = smod_type_name;
			spm_opstrm.Add(new_smod);

			smod_matr_graf.Add(new_smod_id, new Dictionary<string, List<string> >() );
			smod_matr_prop.Add(new_smod_id, new Dictionary<string, List<string> > () );
			justSMod_matr_prop.Add(new_smod_id, new Dictionary<string, List<string> > () );
			justNotSMod_matr_prop.Add(new_smod_id, new Dictionary<string, List<string> > () );
			
			smod_para.Add(new_smod_id, new List<int>() );
			smod_tsep.Add(new_smod_id, new List<int>() );

			deleted.Add(false);
			modified.Add(false);
			added.Add(true);

			return new_smod_id;
		}

		/// <summary> 
		/// Function to delete SModel element in the SMod manager (use this only for the new SModel!). All data will be lost even after anywrite/reload
		/// Element must have id != 0 and nomstm == 0. 
		/// </summary>
		/// <see cref="i_SMod.nomstm"/>
		/// <see cref="i_Element.nomstm"/>
		/// <see cref="m_SModMng.CreateSMod(string)"/>
		/// 
		public void DeleteSMod(i_Element element)
		{
			if (element.id <= 0)
			{
				return;
			}
			if (element.id < spm_opstrm.Count)
			{
				deleted[element.id] = true;
				element.nomstm = 0;
			}
		}


		/// <summary> Событие к запросу метоток существующих элементов (для метода сохранения) </summary>
		/// <returns> Словарь [int -- id_element, string -- metka]</returns>
		/// <see cref="m_SModMng.eNeededPropMetkasDictDelegate"/>
		/// <see cref="m_SModMng.saveSModToSPB"/>
		public event eNeededElemMetkasDictDelegate eNeededElemMetkasDict;

		/// <summary> Событие к запросу метоток существующих свойств (для метода сохранения) </summary>
		/// <returns> Словарь [int -- id_prop, string -- metka]</returns>
		/// <see cref="m_SModMng.eNeededElemMetkasDictDelegate"/>
		/// <see cref="m_SModMng.saveSModToSPB"/>
		public event eNeededPropMetkasDictDelegate eNeededPropMetkasDict;

		/// <summary> Событие к запросу id существующих элементов (для метода загрузки) </summary>
		/// <returns> Словарь [string -- metka, int -- id_element]</returns>
		/// <see cref="m_SModMng.eNeededPropIDsDictDelegate"/>
		/// <see cref="m_SModMng.loadSModFromSPB"/>
		/// <see cref="m_SModMng.convertPropBimatrListToMatrMarksDict"/>
		/// <see cref="m_SModMng.convertElemBimatrListToMatrMarksDict"/>
		public event eNeededElemIDsDictDelegate eNeededElemIDsDict;

		/// <summary> Событие к запросу id существующих свойств (для метода загрузки) </summary>
		/// <returns> Словарь [string -- metka, int -- id_prop]</returns>
		/// <see cref="m_SModMng.eNeededPropIDsDictDelegate"/>
		/// <see cref="m_SModMng.loadSModFromSPB"/>
		/// <see cref="m_SModMng.convertPropBimatrListToMatrMarksDict"/>
		public event eNeededPropIDsDictDelegate eNeededPropIDsDict;

		/// <summary> Событие к установке link'а между элементом и его структурной моделью </summary>
		/// <returns> - </returns>
		/// <see cref="m_SModMng.loadSModFromSPB"/>
		public event eNeededSetNomStMIDToElemDelegate eNeededSetNomStMIDToElem;

		/// <summary> Supporting event to notificate the user of the solid actions or exceptions </summary>
		public event eWantToSayDelegate eWantToSay;

		/// <summary> Метод сохранения структурных моделей в .spb файл </summary>
		/// <remarks> При открытии файла он затирается и перезаписывается! </remarks>
		/// <remarks> Метод считает, что в памяти имеются ранее открытые матрицы и производит их конвертацию в двоичный файл </remarks>
		/// <remarks> Методы производят конвертацию данных для сохранения из тестовых словарей в вид бимматриц и обратно </remarks>
		/// 
		/// <see cref="m_SModMng.convertMatrMarksDictToPropBimatrList(Dictionary<string, List<string>>, Dictionary<string, int>, Dictionary<string, int>)"/>
		/// <see cref="m_SModMng.convertPropBimatrListToMatrMarksDict(Dictionary<int, string>, Dictionary<int, string>, List<int>)"/>
		/// <see cref="m_SModMng.convertMatrMarksDictToElemBimatrList(Dictionary<string, List<string>>, Dictionary<string, int>)"/>
		/// <see cref="m_SModMng.convertElemBimatrListToMatrMarksDict(Dictionary<int, string>, List<int>)"/>
		/// 
		/// <param name="filename"> Абсолютный или относительный(из "текущего" пути) путь с именем .spb файла </param>
		public void saveSModToSPB(string filename)
		{
			Message("Начало метода записи разделов с данными по структурным моделям", 81);

			// Осторожно не нарушить размер записи данных / формат
			// Информация из OCPB
			// Структурная модель формируется множеством разделов:
			// OPSTRM + NOMSTM,PARA,REDMT,TSEP,KONST,BIMATR,FTYPE

			// Обязательный раздел OPSTRM включает в себя три структуры, представляющих собой перечень адресов и длин последующих разделов структурной модели — суммарно 60 байт.

			// 1. Integer (4) — базовый коэффициент проектной перезаписи;
			// 2. Integer (4) — адрес расположения в файле спб-модели базового проектанта базового коэффициента проектной перезаписи;
			// 3. Integer (4) — адрес расположения в файле спб-модели номера структурной модели заимствованного из модуля банка описания формата;
			// 4. Char*16 (16) — текстовое наименование типа структурной модели;
			// 5. Integer (4) — длина раздела;
			// 6. Integer (4) — адрес раздела ;
			// 7. Integer (4) — длины раздела PARA;
			// 8. Integer (4) —  адрес раздела PARA;
			// 9. Integer (4) — длины раздела TSEP;
			// 10. Integer (4) — адрес раздела TSEP;
			// 11. Integer (4) — длина раздела SREDMT;
			// 12. Integer (4) — адрес раздела SREDMT.

			// Определяем ИД нового файла для записи (затираем старый)
			vsegmCS.TSegmBase spb_stream = null;
			vsegmCS.VBaz.baz_wklbz(out spb_stream, 4, filename);
			System.GC.Collect();

			
			// В отличие от прочтения, раздел OPSTRM мы записываем самым последним, заголвок не нужен


			List<int> spb_tsep_list = new List<int>();
			List<int> spb_para_list = new List<int>();
			List<int> spb_bimatr_list = new List<int>();

			// В этом цикле мы не будем идти по записям OPSTRM, так как это невозможно -- вся информация записана в отдельных разделах 
			int ad_tsep = 1;
			int ad_para = 1;
			int ad_bimatr = 1;

			for (int i = 1; i < spm_opstrm.Count; i++)
			{
				List<int> tmpl = new List<int>();

				spm_opstrm[i].adtsep = ad_tsep;
				spm_opstrm[i].dltsep = smod_tsep[i].Count;
				if (spm_opstrm[i].dltsep > 0)
				{
					spb_tsep_list.AddRange(smod_tsep[i]);
					spb_tsep_list.Add(0);	// Отделяем метки
					ad_tsep += (smod_tsep[i].Count +1);
				}
				
				
				spm_opstrm[i].adpar = ad_para;
				spm_opstrm[i].dlpara = smod_para[i].Count;
				if (spm_opstrm[i].dlpara > 0)
				{
					spb_para_list.AddRange(smod_para[i]);
					spb_para_list.Add(0);	// Отделяем метки
					ad_para += (smod_para[i].Count +1);
				}
				
				
				spm_opstrm[i].adsmod = ad_bimatr;


				// Матрицы записыываем в строки, струтурирвоанные по нормам элементного состава
				tmpl = convertMatrMarksDictToPropBimatrList(smod_matr_prop[i], eNeededElemMetkasDict(i), eNeededPropMetkasDict(i) );
				spm_opstrm[i].dlsmod = tmpl.Count;
				if (spm_opstrm[i].dlsmod > 0)
				{
					spb_bimatr_list.AddRange(tmpl);
					spb_bimatr_list.Add(0);	// Отделяем метки
					ad_bimatr += (tmpl.Count +1);
				}
				
				
				spm_opstrm[i].adgras = ad_bimatr;
				
				tmpl = convertMatrMarksDictToElemBimatrList(smod_matr_graf[i], eNeededElemMetkasDict(i));
				spm_opstrm[i].dlgras = tmpl.Count;
				if (spm_opstrm[i].dlgras > 0)
				{
					spb_bimatr_list.AddRange(tmpl);
					spb_bimatr_list.Add(0);	// Отделяем метки
					ad_bimatr += (tmpl.Count +1);
				}

			}

			byte[] spb_ints_bytes = new byte[ (spb_tsep_list.Count) *4 ];
			int ibl = 0;
			for (int i = 0; i < spb_tsep_list.Count; i++)
			{
				ibl = s_utils.copyByteArrayToByteArray(System.BitConverter.GetBytes(spb_tsep_list[i]), spb_ints_bytes, 4, ibl);
			}
			vsegmCS.VBaz.bbb_zapbzb(spb_stream, "TSEP", 1, spb_ints_bytes.Length, spb_ints_bytes);
			spb_ints_bytes = new byte[0];
			spb_tsep_list = new List<int>();
			spb_tsep_list.TrimExcess();
			Message("-Записали TSEP (" + ibl +" байт, "+ (ibl / 4) + " элементов)", 85);

			spb_ints_bytes = new byte[ (spb_para_list.Count) *4 ];
			ibl = 0;
			for (int i = 0; i < spb_para_list.Count; i++)
			{
				ibl = s_utils.copyByteArrayToByteArray(System.BitConverter.GetBytes(spb_para_list[i]), spb_ints_bytes, 4, ibl);
			}
			vsegmCS.VBaz.bbb_zapbzb(spb_stream, "PARA", 1, spb_ints_bytes.Length, spb_ints_bytes);
			spb_ints_bytes = new byte[0];
			spb_para_list = new List<int>();
			spb_para_list.TrimExcess();
			Message("-Записали PARA (" + ibl +" байт, "+ (ibl / 4) + " элементов)", 85);


			spb_ints_bytes = new byte[ (spb_bimatr_list.Count) *4 ];
			ibl = 0;
			for (int i = 0; i < spb_bimatr_list.Count; i++)
			{
				ibl = s_utils.copyByteArrayToByteArray(System.BitConverter.GetBytes(spb_bimatr_list[i]), spb_ints_bytes, 4, ibl);
			}
			vsegmCS.VBaz.bbb_zapbzb(spb_stream, "BIMATR", 1, spb_ints_bytes.Length, spb_ints_bytes);
			spb_ints_bytes = new byte[0];
			spb_bimatr_list = new List<int>();
			spb_bimatr_list.TrimExcess();
			Message("-Записали BIMATR (" + ibl +" байт, "+ (ibl/ 4) + " элементов)", 85);

			System.GC.Collect();

			// Длина раздела OPSTRM
			int count_spb_opstrm = spm_opstrm.Count;
			// Суммарная длина записи
			int count_byte = 0;
			byte[] spb_transf_data = new byte[(count_spb_opstrm - 1) * 60];

			byte[] kwkon;
			byte[] adkon;
			byte[] ngkon;
			string tpsmod;
			byte[] tpsmod_b;
			byte[] dlsmod;
			byte[] adsmod;
			byte[] dlpara;
			byte[] adpar;
			byte[] dltsep;
			byte[] adtsep;
			byte[] dlgras;
			byte[] adgras;
			int t;

			for (int i = 1; i < count_spb_opstrm; i++)
			{
				kwkon = System.BitConverter.GetBytes(spm_opstrm[i].kwkon);
				adkon = System.BitConverter.GetBytes(spm_opstrm[i].adkon);
				ngkon = System.BitConverter.GetBytes(spm_opstrm[i].ngkon);
				// Диапазон д.б. <= 16
				tpsmod = spm_opstrm[i].tpsmod;
				if (tpsmod.Length < 16)
				{
					// PadRight добавляет символы справа(вверху) для выставления по правому краю
					tpsmod = tpsmod.PadRight(16, ' ');
				}
				tpsmod_b = System.Text.Encoding.GetEncoding(1251).GetBytes(tpsmod);

				dlsmod = System.BitConverter.GetBytes(spm_opstrm[i].dlsmod);
				adsmod = System.BitConverter.GetBytes(spm_opstrm[i].adsmod);
				dlpara = System.BitConverter.GetBytes(spm_opstrm[i].dlpara);
				adpar = System.BitConverter.GetBytes(spm_opstrm[i].adpar);
				dltsep = System.BitConverter.GetBytes(spm_opstrm[i].dltsep);
				adtsep = System.BitConverter.GetBytes(spm_opstrm[i].adtsep);
				dlgras = System.BitConverter.GetBytes(spm_opstrm[i].dlgras);
				adgras = System.BitConverter.GetBytes(spm_opstrm[i].adgras);

				//60 - максимальная длина данных
				for (t = 0; ( t < kwkon.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = kwkon[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < adkon.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = adkon[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < ngkon.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = ngkon[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < tpsmod_b.Length) &&
							( t < 16); t++)
				{
					spb_transf_data[count_byte] = tpsmod_b[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < dlsmod.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = dlsmod[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < adsmod.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = adsmod[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < dlpara.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = dlpara[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < adpar.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = adpar[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < dltsep.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = dltsep[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < adtsep.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = adtsep[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < dlgras.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = dlgras[t];
					count_byte += 1;
				}
				//60 - максимальная длина данных
				for (t = 0; ( t < adgras.Length) &&
							( t < 4); t++)
				{
					spb_transf_data[count_byte] = adgras[t];
					count_byte += 1;
				}
			}

			vsegmCS.VBaz.bbb_zapbzb(spb_stream, "OPSTRM", 1, spb_transf_data.Length, spb_transf_data);
			Message("-Записали OPSTRM (" + count_byte +" байт, "+ (count_byte / 60) + " элементов)", 85);

			spb_transf_data = new byte[0];

			// Закрываем файл с моделью
			vsegmCS.VBaz.baz_wykbz(spb_stream);
			System.GC.Collect();

			Message("Конец метода записи разделов с данными по структурным моделям", 80);
		}

		/// <summary> Метод чтения структурных моделей из .spb файла </summary>
		/// <param name="filename"> Абсолютный или относительный(из "текущего" пути) путь с именем .spb файла </param>
		public void loadSModFromSPB(string filename)
		{
			Message("Начало метода чтения разделов с данными по структурным моделям", 81);

			// Определяем ИД файла для чтения
			vsegmCS.TSegmBase spb_stream = null;
			vsegmCS.VBaz.baz_wklbz(out spb_stream, 4, filename);
			System.GC.Collect();

			int count_opstrm = s_utils.getRazdelItemsCount("OPSTRM", spb_stream);
			int opstrm_size = 60;
			byte[] transf_data = s_utils.getBytesFromSPBRazdel("OPSTRM", 1, count_opstrm * opstrm_size, spb_stream);
			
			for (int i = 0; (i < count_opstrm) && ((i + 1) * opstrm_size <= transf_data.Length); i++)
			{
				OPSTRM tmp_str = new OPSTRM();
				tmp_str.kwkon = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 0);
				tmp_str.adkon = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 4);
				tmp_str.ngkon = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 8);
				tmp_str.tpsmod = 		System.Text.Encoding.GetEncoding(1251).GetString(transf_data, (i*opstrm_size) + 12, 16);
				tmp_str.dlsmod = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 28);
				tmp_str.adsmod = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 32);
				tmp_str.dlpara = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 36);
				tmp_str.adpar = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 40);
				tmp_str.dltsep = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 44);
				tmp_str.adtsep = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 48);
				tmp_str.dlgras = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 52);
				tmp_str.adgras = 		System.BitConverter.ToInt32(transf_data, (i*opstrm_size) + 56);

				int new_smod_id = spm_opstrm.Count;

				spm_opstrm.Add(tmp_str);

				// Добавляем в словари почоловично
				if (! smod_tsep.ContainsKey(new_smod_id))
				{
					smod_tsep.Add(new_smod_id, new List<int>());
				}
				if (! smod_para.ContainsKey(new_smod_id))
				{
					smod_para.Add(new_smod_id, new List<int>());
				}
				if (! smod_matr_prop.ContainsKey(new_smod_id))
				{
					smod_matr_prop.Add(new_smod_id, new Dictionary<string, List<string>>());
				}
				if (! justSMod_matr_prop.ContainsKey(new_smod_id))
				{
					justSMod_matr_prop.Add(new_smod_id, new Dictionary<string, List<string>>());
				}
				if (! justNotSMod_matr_prop.ContainsKey(new_smod_id))
				{
					justNotSMod_matr_prop.Add(new_smod_id, new Dictionary<string, List<string>>());
				}
				if (! smod_matr_graf.ContainsKey(new_smod_id))
				{
					smod_matr_graf.Add(new_smod_id, new Dictionary<string, List<string>>());
				}
				added.Add(false);
				deleted.Add(false);
				modified.Add(false);
			}
			transf_data = null;
			spm_opstrm.TrimExcess();
			Message("-Считали OPSTRM (" + count_opstrm * 60 +" байт, "+ count_opstrm +" элементов)", 85);


			int count_NOMSTM = s_utils.getRazdelItemsCount("NOMSTM", spb_stream) * 4;
			List<int> lst_nomst = new List<int>();
			lst_nomst.Add(0);
			lst_nomst.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("NOMSTM", 1, count_NOMSTM, spb_stream)));
			Message("-Считали NOMSTM (" + count_NOMSTM +" байт, "+ (count_NOMSTM/ 4) + " элементов)", 85);

			// Привязка созданных ранее структурных моделей к элементам и соединениям
			for (int i = 1; i < lst_nomst.Count; i++)
			{
				if (lst_nomst[i] > 0)
				{
					if (lst_nomst[i] < spm_opstrm.Count)
					{
						if (eNeededSetNomStMIDToElem != null)
						{
							eNeededSetNomStMIDToElem(i, lst_nomst[i]);
						}
						else
						{
							Message("Нет реализации для события eNeededSetNomStMIDToElem", 9);
						}
					}
					else
					{
						Message("NOMSTM ссылается на не существующую модель", 7);
					}
				}
			}
			lst_nomst.Clear();
			lst_nomst.TrimExcess();


			int count_TSEP = s_utils.getRazdelItemsCount("TSEP", spb_stream) * 4;
			List<int> lst_tsep = new List<int>();
			lst_tsep.Add(0);
			lst_tsep.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("TSEP", 1, count_TSEP, spb_stream)));
			Message("-Считали TSEP (" + count_TSEP +" байт, "+ (count_TSEP/ 4) + " элементов)", 85);

			int count_PARA = s_utils.getRazdelItemsCount("PARA", spb_stream) * 4;
			List<int> lst_para = new List<int>();
			lst_para.Add(0);
			lst_para.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("PARA", 1, count_PARA, spb_stream)));
			Message("-Считали PARA (" + count_PARA +" байт, "+ (count_PARA/ 4) + " элементов)", 85);
			
			int count_BIMATR = s_utils.getRazdelItemsCount("BIMATR", spb_stream) * 4;
			List<int> lst_bimatr = new List<int>();
			lst_bimatr.Add(0);
			lst_bimatr.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("BIMATR", 1, count_BIMATR, spb_stream)));
			Message("-Считали BIMATR (" + count_BIMATR +" байт, "+ (count_BIMATR/ 4) + " элементов)", 85);


			// Сопоставляем данные с моделями -- атрибуты целиком только в правильном порядке!
			for (int i = 1; i < spm_opstrm.Count; i++)
			{
					if (spm_opstrm[i].dltsep > 0)
					{
						if (isRangeInList(lst_tsep.Count, spm_opstrm[i].adtsep, spm_opstrm[i].dltsep))
						{
							smod_tsep[i] = lst_tsep.GetRange(spm_opstrm[i].adtsep, spm_opstrm[i].dltsep);
						}
						else
						{
							Message("OPSTRM ссылается на данные вне раздела TSEP", 7);
						}
					}
					if (spm_opstrm[i].dlpara > 0)
					{
						if (isRangeInList(lst_para.Count, spm_opstrm[i].adpar, spm_opstrm[i].dlpara))
						{
							smod_para[i] = lst_para.GetRange(spm_opstrm[i].adpar, spm_opstrm[i].dlpara);
						}
						else
						{
							Message("OPSTRM ссылается на данные вне раздела PARA", 7);
						}
					}
					
					if (eNeededElemIDsDict != null && eNeededPropIDsDict != null)
					{
						if (spm_opstrm[i].dlsmod > 0)
						{
							if (isRangeInList(lst_bimatr.Count, spm_opstrm[i].adsmod, spm_opstrm[i].dlsmod))
							{
								smod_matr_prop[i] = convertPropBimatrListToMatrMarksDict(
									eNeededElemIDsDict(i),
									eNeededPropIDsDict(i),
									lst_bimatr.GetRange(spm_opstrm[i].adsmod, spm_opstrm[i].dlsmod));
							}
							else
							{
								Message("OPSTRM ссылается на данные вне раздела BIMATR", 7);
							}
						}
						if (spm_opstrm[i].dlgras > 0)
						{
							if (isRangeInList(lst_bimatr.Count, spm_opstrm[i].adgras, spm_opstrm[i].dlgras))
							{
								smod_matr_graf[i] = convertElemBimatrListToMatrMarksDict(
									eNeededElemIDsDict(i),
									lst_bimatr.GetRange(spm_opstrm[i].adgras, spm_opstrm[i].dlgras));
							}
							else
							{
								Message("OPSTRM ссылается на данные вне раздела BIMATR", 7);
							}
						}
					}
			}
			Message("--Сформировали матрицы", 85);



			// Закрываем файл с моделью, выходим из метода, освобождаем память
			vsegmCS.VBaz.baz_wykbz(spb_stream);
			System.GC.Collect();
			Message("Конец метода чтения разделов с данными по структурным моделям", 80);
		}

		private static bool isRangeInList(int count, int start, int length)
		{
			return start >= 0 && length >= 0 && start <= count - length;
		}

		/// <summary> Метод конвертации из банка в память: Матрица свойств -- одномерный список Int32 </summary>
		/// <remarks> Код критически завязан на нумерацию ключей! </remarks>
		/// <remarks> Главное отличие от грэфа -- обработка кратных строк по типу: 00000001 11100100 00111001 00000001 00000010 ...; </remarks>
		/// <param name="DictElemIDsToMetka">[int: STR_ELEM_ID, string: META_ELEM]</param>
		/// <param name="DictKontIDsToMetka">[int: STR_ELEM_ID, string: META_ELEM]</param>
		/// <param name="matr_ints"> Матрица из банка словаря свойств/федератов и списков контуров </param>
		/// <returns> Матрица-словарь: [string -- metka_element -- отсписком метка_свойство </returns>
		/// <example>
		/// Список для разбора:[	8, 4 --> 8 бит в строкe, 4 свойства
		/// 					17,000,000, 95 --> 1001 0101 00000000 00000000 00000000
		/// 					217, 165, 58, 16,777,473 --> 1101 1001 1010 0101 00111010 00000001 00000001 00000000
		/// 					133, 165, 212, 67, 33,555,084, 1, 8,720,640] 
		/// 					--> 
		/// 					1000 0101 1010 0101	1101 0100 01000011,
		/// 					00000100 00000001 0000100 00000001,
		/// 					10000100 00011001 01100101 00000001,
		/// 					01000100 00000101 00010001 00000000</example>
		/// <example>
		/// Словарь для разбора
		/// Нормализация без добавления фиктивных свойств для различия количества байт свойств по строкам
		/// [ [0 :  [ Lst(string)[4,3,1,2] ]],
		///   [1 :  [ Lst(string)[5,3,1,2] ]],
		///   [2 :  [ Lst(string)[3,4] ]],
		///   [3 :  [ Lst(string)[3,4,6] ]]]
		/// </example>
		/// <see cref="i_SMod.convertBitArrayToDictMatrMarksWBit"/>
		public Dictionary<string, List<string>> convertPropBimatrListToMatrMarksDict(Dictionary<int, string> DictElemIDsToMetka, Dictionary<int, string> DictKontIDsToMetka, List<int> matr_ints)
		{
			Dictionary<string, List<string>> res = new Dictionary<string, List<string>>();
			// Матрицы записаны как list, размер матрицы записан в первых двух ячеек
			if (matr_ints.Count < 2)
			{
				return res;
			}
			if (DictElemIDsToMetka.Count <= 0 || DictKontIDsToMetka.Count <= 0)
			{
				return res;
			}

			int ints_in_row = matr_ints[0];
			int elem_num = matr_ints[1];
			int current_row = 2;
			if (ints_in_row < 0 || elem_num < 0 || (long)ints_in_row * elem_num > matr_ints.Count - 2)
			{
				Message("Размер матрицы свойств не соответствует данным", 50);
				return res;
			}
			for (int i = 1; i <= elem_num; i++)
			{
				List<string> line = new List<string>();
				int element_id = 1;
				// Сначала проходимся по всем ячейкам в строке
				for (int j = 0; j < ints_in_row; j++)
				{
					BitArray bits;
					try
					{
						bits = new BitArray(matr_ints.GetRange(current_row, 1).ToArray());
					}
					catch(System.Exception)
					{
						Message("Ошибки при работе с матрицами свойств", 50);
						bits = new BitArray(new int[8]);
					}
					for(int k = 0; k < bits.Count; k++)
					{
						if(bits[k])
						{
							if(DictKontIDsToMetka.ContainsKey(element_id))
							{
								line.Add(DictKontIDsToMetka[element_id]);
							}
						}
						element_id += 1;
					}
					// 8 бит == 1 байт, пример: ... | 10000001 | ...
					current_row += 1;
				}
				// Теперь переходим к следующей строке матрицы
				if (DictElemIDsToMetka.ContainsKey(i) && ! res.ContainsKey(DictElemIDsToMetka[i]) )
				{
					res[DictElemIDsToMetka[i]] = line;
				}
				else
				{
					Message("Найдены повторяющиеся метки в элементе", 3);
				}
			}
			// Приводим Матрицу из банка словаря свойств/федератов и списков контуров в матрицу-словарь
			return res;
		}


		/// <summary> Метод конвертации из памяти в банк: Матрица Свойств</summary>
		/// <remarks> Код критически завязан на нумерацию ключей! </remarks>
		/// <remarks> Нормализация без добавления фиктивных свойств для различия количества байт свойств по строкам
		/// <example> [ [0 :  [ Lst(string)[4,3,1,2] ]],
		///   [1 :  [ Lst(string)[5,3,1,2] ]],
		///   [2 :  [ Lst(string)[3,4] ]],
		///   [3 :  [ Lst(string)[3,4,6] ]]]
		/// </example>
		/// <example>
		/// Список для генерации:[	8. 4 --> 8 бит в строкe, 4 свойства
		/// 					17,000,000. 95 --> 1001 0101 00000000 00000000 00000000
		/// 					217. 165. 58. 16,777,473 --> 1101 1001 1010 0101 00111010 00000001 00000001 00000000
		/// 					133. 165. 212. 67. 33,555,084. 1. 8,720,640] 
		/// 					--> 
		/// 					1000 0101 1011 0000
		/// 					0000 0011 0000 0010 0000 0001 0000 0000
		/// 					1001 0101 0001 0010
		/// 					0000 1000 0000 1010 1000 0011 0100 1100]
		/// </example>
		/// </remarks>
		/// <param name="MatrMarksDict"> Матрица-словарь: [string -- metka_element -- списком метка_свойство </param>
		/// <param name="DictMetkaToElemIDs"> Словарь сопоставляющий метки элементов к ID элемента </param>
		/// <param name="DictMetkaToKontIDs"> Словарь сопоставляющий метки свойств к ID свойства </param>
		/// <returns> Матрица из банка словаря свойств/федератов и списков контуров </returns>
		/// <see cref="i_SMod.convertDictMatrMarksToBitArrayWBit"/>
		public List<int> convertMatrMarksDictToPropBimatrList(Dictionary<string, List<string>> MatrMarksDict, Dictionary<string, int> DictMetkaToElemIDs, Dictionary<string, int> DictMetkaToKontIDs)
		{
			List<int> res = new List<int>();
			// Матрица может отсутствовать!
			if (MatrMarksDict.Count <= 0)
			{
				return res;
			}
			if (DictMetkaToElemIDs.Count <= 0 || DictMetkaToKontIDs.Count <= 0)
			{
				return res;
			}

			// Получили лист метов элементов
			string[] constr_metki_element= new string[DictMetkaToElemIDs.Count];
			DictMetkaToElemIDs.Keys.CopyTo(constr_metki_element, 0);
			// Получили лист метов контуров (для свойств)
			string[] constr_metki_KONT= new string[DictMetkaToKontIDs.Count];
			DictMetkaToKontIDs.Keys.CopyTo(constr_metki_KONT, 0);

			int ints_in_row = 1;
			int bit_counter = 0;
			// Каждая строка
			for (int j = 0; j < constr_metki_KONT.Length; j++)
			{
				// Обработка для каждого бита
				if (bit_counter >= 32)
				{
					// Нужно больше одного int на строку
					ints_in_row += 1;
					// Текущий бит -- первый в новом int, сейчас добавляем к bit_counter +1
					bit_counter = 0;
				}
				bit_counter += 1;
			}
			// Количество строк
			int element_count = constr_metki_element.Length;
			res.Add(ints_in_row);
			res.Add(element_count);

			// Формируем каждую строку матрицы
			for(int i = 0; i < constr_metki_element.Length; i++)
			{
				List<byte> row = new List<byte>();
				if(MatrMarksDict.ContainsKey(constr_metki_element[i]))
				{
					// Матрица только для свойств
					List<bool> bit_list = new List<bool>();

					// Словарь матриц элементов содержит листы с наборами меток
					for (int j = 0; j < constr_metki_KONT.Length; j++)
					{
						// Проверяем наличие в нормативе структрной модели метки на каждое свойство
						if (MatrMarksDict[constr_metki_element[i]].Contains(constr_metki_KONT[j]))
						{
							bit_list.Add(true);
						}
						else
						{
							bit_list.Add(false);
						}
					}

					// Konvertiruem stroku v byti dlya banka
					List<bool> partial_bit_list = new List<bool>();
					// List with fragments of 8 bit
					for (int j = 0; j < bit_list.Count; j++)
					{
						partial_bit_list.Add(bit_list[j]);
						if (partial_bit_list.Count == 8)
						{
							row.Add(s_utils.convertBitArrayToOneByte(new BitArray( partial_bit_list.ToArray())));
							partial_bit_list = new List<bool>();
						}
					}
					// Нормализация до количества бит пригодных для записи в банк
					for (int j = partial_bit_list.Count; j < 8; j++)
					{
						partial_bit_list.Add(false);
					}
					row.Add(s_utils.convertBitArrayToOneByte(new BitArray( partial_bit_list.ToArray())));
					// Очищаем данные
					partial_bit_list = new List<bool>();

					// Нормализация матрицы: все строки в матрице должны иметь одинаковую длину
					if (row.Count < ints_in_row * 4)
					{
						for (int j = row.Count; j < (ints_in_row * 4); j++)
						{
							row.Add(0);
						}
					}
				}
				else
				{
					// Нет записи в словаре
					for (int j = 0; j < ints_in_row * 4; j++)
					{
						row.Add(0);
					}
				}

				// Добавляем строку в матрицу банка данных
				byte[] tmp_row = row.ToArray();
				for (int j = 0; j < ints_in_row; j++)
				{
					// Создаём int из 4 байт -- [1] [2] [3] [4]
					res.Add(System.BitConverter.ToInt32(tmp_row, j*4));
				}
				tmp_row = null;
			}

			return res;
		}


		/// <summary> Метод конвертации из банка в память: Матрица Графа </summary>
		/// <remarks> Код критически завязан на нумерацию ключей! </remarks>
		/// <remarks> Главное отличие от свойства -- обработка бит по строке вида: 10000000 11110100 11111001 00000001 00001001 ...; </remarks>
		/// <param name="DictElemIDsToMetka">[int: STR_ELEM_ID, string: META_ELEM]</param>
		/// <param name="matr_ints"> Матрица из банка словаря свойств/федератов и списков контуров </param>
		/// <returns> Матрица-словарь: [string -- metka_element -- отсписком метка_элемента </returns>
		/// <example>
		/// Список для разбора:[	8, 4 --> 8 бит в строкe, 4 элемента
		/// 					17,000,000, 95 --> 1001 0101 00000000 00000000 00000000
		/// 					217, 165, 58, 16,777,473 --> 1101 1001 1010 0101 00111010 00000001 00000001 00000000
		/// 					133, 165, 212, 67, 33,555,084, 1, 8,720,640] 
		/// 					--> 
		/// 					1000 0101 1010 0101	1101 0100 01000011,
		/// 					00000100 00000001 0000100 00000001,
		/// 					10000100 00011001 01100101 00000001,
		/// 					01000100 00000101 00010001 00000000</example>
		/// <example>
		/// [ [7 :  [ Lst(string)[1,2,3] ]],
		///   [5 :  [ Lst(string)[7] ]],
		///   [3 :  [ Lst(string)[7,1] ]]]
		/// </example>
		/// <see cref="i_SMod.convertBitArrayToDictMatrMarksWBit"/>
		public Dictionary<string, List<string>> convertElemBimatrListToMatrMarksDict(Dictionary<int, string> DictElemIDsToMetka, List<int> matr_ints)
		{
			Dictionary<string, List<string>> res = new Dictionary<string, List<string>>();
			// Матрицы записаны как list, размер матрицы записан в первых двух ячеек
			if (matr_ints.Count < 2)
			{
				return res;
			}

			int ints_in_row = matr_ints[0];
			int elem_num = matr_ints[1];
			int current_row = 2;
			if (ints_in_row < 0 || elem_num < 0 || (long)ints_in_row * elem_num > matr_ints.Count - 2)
			{
				Message("Размер матрицы графа не соответствует данным", 50);
				return res;
			}

			// Каждый элемент графа = 1 бит, конвертируем каждую строчку матрицы целиком
			for (int i = 1; i <= elem_num; i++)
			{
				List<string> line = new List<string>();
				int element_id = 1;
				for (int j = 0; j < ints_in_row; j++)
				{
					BitArray bits = new BitArray(matr_ints.GetRange(current_row, 1).ToArray());
					for(int k = 0; k < bits.Count; k++)
					{
						if(bits[k])
						{
							if (DictElemIDsToMetka.ContainsKey(element_id))
							{
								line.Add(DictElemIDsToMetka[element_id]);
							}
						}
						element_id += 1;
					}

					// 8 бит == 1 байт, пример: ... | 10000001 | ...
					current_row += 1;
				}
				// Теперь переходим к следующей строке матрицы
				if (DictElemIDsToMetka.ContainsKey(i) && ! res.ContainsKey(DictElemIDsToMetka[i]) )
				{
					res.Add(DictElemIDsToMetka[i], line);
				}
				else
				{
					Message("Найдены повторяющиеся метки в элементе", 3);
				}
			}
			// Приводим Матрицу из банка графа в матрицу-словарь
			return res;
		}


		/// <summary> Метод конвертации из памяти в банк: Матрица Графа</summary>
		/// <remarks> Код критически завязан на нумерацию ключей! </remarks>
		/// <remarks> Нормализация без добавления фиктивных свойств для различия количества байт свойств по строкам
		/// <example>
		/// Список для генерации:[	6. 4 --> 6 бит в строкe, 4 эелемента
		/// 					33. 19 --> 00100001 00010011
		/// 					179. 28. 48. 191. 23. 7 --> 10110011 00011100 00110000 10111111 00010111 00000111
		/// 					87. 46. 60. 72. 75 --> 01010111 00101110 00111100 01001000 01001011
		/// 					13. 156. 162. 170. 182. 190. 198] 
		/// 					--> 
		/// 					1101 0000 1001 1100	1010 0010 1010 1010 1011 0110 1011 1110 1100 0110
		/// 					0010 0000 0001 0011	1011 0011 0001 1100 0011 0000 1011 1111 0001 0111
		/// 					0101 0111 0010 1110 0011 1100 0100 1000 0100 1011 0000 0000 0000 0000 00000000 00000000</example>
		/// </remarks>
		/// <param name="MatrMarksDict"> Матрица-словарь: [string -- metka_element -- отсписком метка_элемента </param>
		/// <param name="DictMetkaToElemIDs"> Словарь сопоставляющий метки элементов к ID элемента </param>
		/// 
		/// <returns> Матрица из банка графа</returns>
		/// <example>
		/// [ [7 :  [ Lst(string)[1,2,3] ]],
		///   [5 :  [ Lst(string)[7] ]],
		///   [3 :  [ Lst(string)[7,1] ]]]
		/// </example>
		/// <see cref="i_SMod.convertDictMatrMarksToBitArrayWBit"/>
		public List<int> convertMatrMarksDictToElemBimatrList(Dictionary<string, List<string>> MatrMarksDict, Dictionary<string, int> DictMetkaToElemIDs)
		{
			List<int> res = new List<int>();
			// Матрица может отсутствовать!
			if (MatrMarksDict.Count <= 0)
			{
				return res;
			}
			if (DictMetkaToElemIDs.Count <= 0 )
			{
				return res;
			}

			// Получили лист метов элементов
			string[] constr_metki_element= new string[DictMetkaToElemIDs.Count];
			DictMetkaToElemIDs.Keys.CopyTo(constr_metki_element, 0);

			int ints_in_row = 1;
			int bit_counter = 0;
			// Каждая строка
			for (int j = 0; j < constr_metki_element.Length; j++)
			{
				// Обработка для каждого бита
				if (bit_counter >= 32)
				{
					// Нужно больше одного int на строку
					ints_in_row += 1;
					// Текущий бит -- первый в новом int, сейчас добавляем к bit_counter +1
					bit_counter = 0;
				}
				bit_counter += 1;
			}
			// Количество строк
			int element_count = constr_metki_element.Length;
			res.Add(ints_in_row);
			res.Add(element_count);
			
			// Формируем каждую строку матрицы
			for(int i = 0; i < constr_metki_element.Length; i++)
			{
				List<byte> row = new List<byte>();
				if(MatrMarksDict.ContainsKey(constr_metki_element[i]))
				{
					List<bool> bit_list = new List<bool>();

					for (int j = 0; j < constr_metki_element.Length; j++)
					{
						// Проверяем наличие в нормативе структрной модели метки на каждое свойство
						if (MatrMarksDict[constr_metki_element[i]].Contains(constr_metki_element[j]))
						{
							bit_list.Add(true);
						}
						else
						{
							bit_list.Add(false);
						}
						if (bit_list.Count == 8)
						{
							row.Add(s_utils.convertBitArrayToOneByte(new BitArray( bit_list.ToArray())));
							bit_list = new List<bool>();
						}
					}
					// Неполный последний байт
					if (bit_list.Count > 0)
					{
						row.Add(s_utils.convertBitArrayToOneByte(new BitArray( bit_list.ToArray())));
					}
				}
				// Нормализация матрицы: все строки в матрице должны иметь одинаковую длину
				if (row.Count < ints_in_row * 4)
				{
					for (int j = row.Count; j < (ints_in_row * 4); j++)
					{
						row.Add(0);
					}
				}

				// Добавляем строку в матрицу банка данных
				byte[] tmp_row = row.ToArray();
				for (int j = 0; j < ints_in_row; j++)
				{
					// Создаём int из 4 байт -- [1] [2] [3] [4]
					res.Add(System.BitConverter.ToInt32(tmp_row, j*4));
				}
				tmp_row = null;
			}

			return res;
		}


		// Вспомогательные структурки

		/// <summary> Доп структура для загрузки и сохранения смоделей </summary>
		[System.Serializable]
		public class OPSTRM
		{
			public int kwkon {get;set;}
			public int adkon {get;set;}
			public int ngkon {get;set;}
			public string tpsmod {get;set;}
			public int dlsmod {get;set;}
			public int adsmod {get;set;}
			public int dlpara {get;set;}
			public int adpar {get;set;}
			public int dltsep {get;set;}
			public int adtsep {get;set;}
			public int dlgras {get;set;}
			public int adgras {get;set;}
		}

		// Базовый класс для межуровневых событий
		public delegate Dictionary<int, string> eNeededElemIDsDictDelegate(int nomstm);
		public delegate Dictionary<string, int> eNeededElemMetkasDictDelegate(int nomstm);
		public delegate Dictionary<int, string> eNeededPropIDsDictDelegate(int nomstm);
		public delegate Dictionary<string, int> eNeededPropMetkasDictDelegate(int nomstm);
		public delegate void eNeededSetNomStMIDToElemDelegate(int elem_id, int nomstm);
		public delegate void eWantToSayDelegate(string message);
	}
}
