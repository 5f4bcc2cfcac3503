/*
 * Builds an RTF text that describes one BririNia element: a header with its code, name and type,
 * followed by optional sections for konturs, parameters, child elements, structure chains,
 * formulas and links. Each section is switched on when its setting in the BririNiaDecomp settings
 * section equals "1". DoDecomp reads every switch once and fetches the element with GetElem. It
 * then appends the enabled sections to one string in a fixed order and finally closes the RTF
 * group. Text from the model can be stripped of ';' and line breaks, and some of it is escaped
 * through rtfText; wrapString is a separate helper that breaks plain text into lines.
 */
using System.Collections.Generic;

namespace BririNia.FW {
    public class BririNiaDecomp {
        /// <summary>
        /// Model that is queried for elements, parameters, konturs, SMod records and links; it is
        /// set once in the constructor.
        /// </summary>
        BririNia bririnia;
        /// <summary>
        /// Source of the on/off switches. Only the exact text "1" turns a switch on, so a missing
        /// or different value leaves that section off.
        /// </summary>
        obdera.tools.dataSettings sets;
        obdera.tools.LogMessagesManager _log = new obdera.tools.LogMessagesManager(typeof(BririNiaDecomp));

        public BririNiaDecomp(BririNia data, obdera.tools.dataSettings sets) {
            bririnia = data;
            this.sets = sets;
        }

        /// <summary>
        /// Returns the whole RTF document for element selected. An id of zero or below returns an
        /// empty string rather than an empty RTF document.
        /// </summary>
        public string DoDecomp(int selected) {
            if (selected <= 0)
                return "";

            bool do_konturs = sets.GetParam("BririNiaDecomp", "do_konturs") == "1";
            bool do_params = sets.GetParam("BririNiaDecomp", "do_params") == "1";
            bool do_elements = sets.GetParam("BririNiaDecomp", "do_elements") == "1";
            bool do_elementsType = sets.GetParam("BririNiaDecomp", "do_elementsType") == "1";

            bool do_struct = sets.GetParam("BririNiaDecomp", "do_struct") == "1";
            bool do_struct_matrix = sets.GetParam("BririNiaDecomp", "do_struct_matrix") == "1";
            bool do_formuls = sets.GetParam("BririNiaDecomp", "do_formuls") == "1";
            bool do_links = sets.GetParam("BririNiaDecomp", "do_links") == "1";

            // The two replace switches are applied to names, parameter comments and text values,
            // never to codes (spec) or metka values.
            bool replace_dotcom_to_com = sets.GetParam("BririNiaDecomp", "replace_dotcom_to_com") == "1";
            bool replace_newline_to_space = sets.GetParam("BririNiaDecomp", "replace_newline_to_space") == "1";
            bool do_insert_comment_assemblyScheme = sets.GetParam("BririNiaDecomp", "do_insert_comment_assemblyScheme") == "1";

            i_Element el = bririnia.GetElem(selected);

            // Opens the outer RTF group with code page 1251 and \fs18, which is 9 pt in
            // half-points; the matching closing brace is appended just before the return.
            string retVal = @"{\rtf1\ansicpg1251\fs18";
            string spec = "", newName = "";
            char type = ' ';



            // In this colour table, \cf2 selects entry 2 (0,0,255) for section headers, \cf6
            // selects entry 6 (255,0,0) for keys, and \cf12 selects entry 12 (128,0,128) for marks
            // and names.
            retVal += @"{\colortbl;\red0\green0\blue0;\red0\green0\blue255;\red0\green255\blue255;\red0\green255\blue0;\red255\green0\blue255;\red255\green0\blue0;\red255\green255\blue0;\red255\green255\blue255;\red0\green0\blue128;\red0\green128\blue128;\red0\green128\blue0;\red128\green0\blue128;\red192\green0\blue0;\red128\green128\blue0;\red128\green128\blue128;\red192\green192\blue192;}";
            spec = el.spec;
            newName = el.name;
            type = el.type;
            if (replace_dotcom_to_com) {
                newName = newName.Replace(';', ',');
            }
            // A Windows line break "\r\n" first becomes two spaces, and the double-space replace
            // then reduces it to one.
            if (replace_newline_to_space) {
                newName = newName.Replace('\n', ' ');
                newName = newName.Replace('\r', ' ');
                newName = newName.Replace("  ", " ");
            }
            retVal += @"{\cf2\b+ОБЪЕКТ;}{\par}";
            // Spec and name go through rtfText so that backslashes and braces in them cannot break
            // the RTF; the type char is written as is.
            retVal += string.Format("  {{\\cf6\\bКОД}}={0}; {{\\cf6\\bИМЯ}}={1}; {{\\cf6\\bТИП}}={2};{{\\par}}", rtfText(spec), rtfText(newName), type);

            // Adds the assembly-scheme header lines and the model name; this only happens when the
            // element points to an SMod record (nomstm > 0).
            if (do_insert_comment_assemblyScheme && el.nomstm > 0) {
                i_SMod mdl = bririnia.GetSMod(el.nomstm);
                retVal += "{\\par}";
                retVal += "!f1(схема сборки)=;{\\par}";
                retVal += "!ГРУППА(схема)=f1;{\\par}";
                retVal += string.Format(@"{{\cf6\bМОДЕЛЬ}}={0};{{\par}}", mdl.tpsmod.Trim());
            }

            // Writes one line per kontur in the form metka(name)=value, then one ГРУППА line for
            // each distinct group_name that lists the metkas of that group.
            if (do_konturs) {
                string konturs = "";
                List<i_Kontur> konturList = bririnia.GetKonturs(selected);
                int konturCount = konturList.Count;

                konturs += "{\\par}";
                for (int i = 0; i < konturCount; i++) {
                    string konturMetka = konturList[i].metka.Trim();
                    string konturName = konturList[i].name.Trim();
                    bool konturVal = konturList[i].value_kontur;

                    // A true value_kontur prints "1" and false prints nothing, e.g. metka "K1",
                    // name "Main", true gives "K1(Main)=1;".
                    konturs += @"   {\cf12 " + konturMetka + "}(" + konturName + @")=" + (konturVal ? "1" : "") + @";{\par}";
                }

                // Collects trimmed metkas under their group_name, keeping kontur order inside each
                // group.
                Dictionary<string, List<string>> konturForGroup = new Dictionary<string, List<string>>();
                foreach (i_Kontur item in konturList) {
                    if (konturForGroup.ContainsKey(item.group_name)) {
                        konturForGroup[item.group_name].Add(item.metka.Trim());
                    } else {
                        List<string> lst = new List<string>();
                        lst.Add(item.metka.Trim());

                        konturForGroup.Add(item.group_name, lst);
                    }
                }

                string[] tmparr = new string[konturForGroup.Keys.Count];
                konturForGroup.Keys.CopyTo(tmparr, 0);
                int cnt = tmparr.Length;
                for (int i = 0; i < cnt; i++) {
                    string groupName = tmparr[i];
                    // For example, group "G" holding metkas a and b becomes "ГРУППА(G)=a,b;".
                    konturs += string.Format(@"   {{\cf6\bГРУППА}}({0})=", groupName);
                    for (int j = 0; j < konturForGroup[tmparr[i]].Count; j++) {
                        konturs += @"{\cf12 " + konturForGroup[tmparr[i]][j] + @"}";

                        // Commas go only between entries, so no comma follows the last metka.
                        if (j < konturForGroup[tmparr[i]].Count - 1) {
                            konturs += ",";
                        }

                    }
                    konturs += @";{\par}";
                }

                if (el.nomstm > 0) {
                    i_SMod mdl = bririnia.GetSMod(el.nomstm);
                    konturs += string.Format(@"  {{\cf6\bМОДЕЛЬ}}={0};{{\par}}", mdl.tpsmod.Trim());
                }

                retVal += konturs;
            }

            // parIds is filled even when do_params is off, because the element and link sections
            // below also use it. The link section reads it by 1-based position through wwpms.
            int parCount = el.AparameterID.Count;
            int[] parIds = new int[parCount];
            el.AparameterID.Values.CopyTo(parIds, 0);

            if (do_params) {
                retVal += @"{\par}{\cf2\b+ПАРАМЕТРЫ;}{\par}";
                string parms = "";
                // Each parameter becomes name(annotation)=value; the annotation is written only
                // when there is a comment, a control flag or a type mark.
                for (int i = 0; i < parCount; i++) {
                    parms += @"   {\cf12 " + bririnia.GetPar(parIds[i]).name + "}";
                    string comment = "";
                    comment = bririnia.GetPar(parIds[i]).comment;
                    string controlMark = "";
                    if (bririnia.GetPar(parIds[i]).control == true) {
                        controlMark = @"+";
                    }
                    bool hasComment = false;
                    bool isControlled = false;
                    bool haveTypeMark = false;
                    if (comment.Length > 0) {
                        hasComment = true;
                    }
                    if (controlMark.Contains(@"+")) {
                        isControlled = true;
                    }
                    string typeMark = "";
                    // Types 4, 6 and 7 get the marks "T:", "m:" and "w:"; all other types get no
                    // mark.
                    if (bririnia.GetPar(parIds[i]).type == 4) {
                        typeMark = "T:";
                        haveTypeMark = true;
                    }
                    if (bririnia.GetPar(parIds[i]).type == 6) {
                        typeMark = "m:";
                        haveTypeMark = true;
                    }
                    if (bririnia.GetPar(parIds[i]).type == 7) {
                        typeMark = "w:";
                        haveTypeMark = true;
                    }

                    if (hasComment) {
                        if (replace_dotcom_to_com) {
                            comment = comment.Replace(';', ',');
                        }
                        if (replace_newline_to_space) {
                            comment = comment.Replace('\n', ' ');
                            comment = comment.Replace('\r', ' ');
                            comment = comment.Replace("  ", " ");
                        }
                    }
                    if (hasComment || isControlled || haveTypeMark) {
                        // For example, a type 4 controlled parameter with comment "note" gets
                        // "(T:+ note)".
                        parms += string.Format("({0}{1} {2})", typeMark, controlMark, comment);
                    }

                    string parValueText = "";
                    // Type 4 values are text and are quoted. Other types are parsed as float with
                    // 1234.567f as the fallback and formatted with up to nine decimals; the comma
                    // becomes a dot, so 0.5 prints as "0.5" whatever the culture and 3 prints as
                    // "3".
                    if (bririnia.GetPar(parIds[i]).type == 4) {
                        parValueText = "'" + bririnia.GetPar(parIds[i]).valueTxt + "'";
                        if (replace_dotcom_to_com) {
                            parValueText = parValueText.Replace(';', ',');
                        }
                        if (replace_newline_to_space) {
                            parValueText = parValueText.Replace('\n', ' ');
                            parValueText = parValueText.Replace('\r', ' ');
                            parValueText = parValueText.Replace("  ", " ");
                        }
                    } else {
                        float f = obdera.tools.ParseManager.ParseFloat(1234.567f, bririnia.GetPar(parIds[i]).value);
                        parValueText = string.Format("{0:#0.#########}", f).Replace(',', '.');
                    }
                    // A numeric value that comes back equal to the 1234.567 fallback is treated as
                    // unset and printed empty, e.g. "name=;".
                    if (parValueText == "{\\iне определено}" || (bririnia.GetPar(parIds[i]).type != 4 && obdera.tools.ParseManager.ParseFloat(0, parValueText) == 1234.567f)) {
                        parValueText = "";
                    }
                    parms += "=" + parValueText +
                                ";{\\par}";
                }

                retVal += parms;
            }

            // Lists the children found by following sled and then spsled, one ЭЛЕМЕНТ line each,
            // followed by a line of their relevant parameters.
            if (do_elements) {
                retVal += @"{\par}{\cf2\b+ЭЛЕМЕНТЫ;}{\par}";
                string phr = "";

                // Once 1000 children have been written, the next one logs a single warning and
                // switches haveFalseLimit on. After that every child is written, so the limit
                // never drops output.
                bool limit1000 = true;
                bool haveFalseLimit = false;
                int limitCount = 0;
                int cl = el.sled;
                while (cl > 0) {
                    if ((limitCount < 1000 & limit1000) || haveFalseLimit) {
                        limitCount++;
                        i_Element child = bririnia.GetElem(cl);

                        string clmetka = child.metka.Trim();
                        string clspec = child.spec.Trim();
                        string clname = child.name.Trim();
                        char cltype = child.type;
                        if (replace_dotcom_to_com) {
                            clname = clname.Replace(';', ',');
                        }
                        if (replace_newline_to_space) {
                            clname = clname.Replace('\n', ' ');
                            clname = clname.Replace('\r', ' ');
                            clname = clname.Replace("  ", " ");
                        }
                        // Metka, spec and name are escaped; the name has already been trimmed and
                        // cleaned by the replace switches.
                        phr += @"  {\cf6\bЭЛЕМЕНТ}=" + rtfText(clmetka) +
                                @"; {\cf6\bКОД}=" + rtfText(clspec) +
                                @"; {\cf6\bИМЯ}=" + rtfText(clname) + ";";
                        if (do_elementsType) {
                            phr += @" {\cf6\bТИП}=" + cltype.ToString() + ";";
                        }
                        phr += "{\\par}";
                        phr += @"      ";
                        // A child parameter whose linkID equals one of the object's parameter ids
                        // is printed as childName=objectParamName. Otherwise it is printed only if
                        // it is controlled or named "кол" and has a defined value.
                        bool paramComplete = false;
                        int[] childParIds = new int[child.AparameterID.Count];
                        child.AparameterID.Values.CopyTo(childParIds, 0);
                        for (int i = 0; i < child.AparameterID.Count; i++) {
                            paramComplete = false;
                            i_Parameter par = bririnia.GetPar(childParIds[i]);
                            int linkId = par.linkID;
                            for (int j = 0; j < parCount; j++) {
                                int curId = parIds[j];
                                if (linkId == curId) {
                                    phr += @"{\cf12" + par.name + "}=" + bririnia.GetPar(parIds[j]).name + @"; ";
                                    paramComplete = true;
                                }
                            }
                            if (!paramComplete) {
                                if (par.control || par.name == "кол") {
                                    string psr = "";
                                    if (par.type == 4) {
                                        psr = par.valueTxt;
                                        if (replace_dotcom_to_com) {
                                            psr = psr.Replace(';', ',');
                                        }
                                        if (replace_newline_to_space) {
                                            psr = psr.Replace('\n', ' ');
                                            psr = psr.Replace('\r', ' ');
                                            psr = psr.Replace("  ", " ");
                                        }
                                    } else {
                                        psr = par.value;
                                    }

                                    // Starts at -1 so that text (type 4) parameters always pass
                                    // the fallback test below.
                                    float psr_num = -1;
                                    if (par.type != 4) {
                                        psr_num = obdera.tools.ParseManager.ParseFloat(1234.567f, psr); // нечисловое значение - как не определенное
                                    }

                                    float untouchedVal = 1234.567f;
                                    // Skips the parameter when its value is "не определено",
                                    // empty, or failed to parse as a number.
                                    if (psr != "не определено" && psr != "" && psr_num != untouchedVal) {
                                        if (bririnia.GetPar(childParIds[i]).type == 4) {
                                            psr = "'" + psr + "'";
                                        } else {
                                            float f6 = untouchedVal; f6 = obdera.tools.ParseManager.ParseFloat(f6, psr);
                                            psr = string.Format("{0:#0.#########}", f6).Replace(',', '.');
                                        }
                                        phr += @"{\cf6" + bririnia.GetPar(childParIds[i]).name + "}=" + psr + @"; ";
                                    }
                                }
                            }
                        }
                        phr += "{\\par}";
                    } else {
                        if (limit1000) {
                            _log.Warn("В объекте " + el.name + " (" + el.spec + ") более 1000 эелементов!");
                            haveFalseLimit = true;
                            continue; // этот элемент выводится на следующем проходе, как и все за ним
                        }
                    }
                    // Advances to the next sibling. The continue above skips this step, so the
                    // same child is processed again with the limit lifted.
                    cl = bririnia.GetElem(cl).spsled;
                }

                retVal += phr;
            }

            // Turns el.Atsep into ЦЕПЬ lines. Each nonzero entry is resolved through
            // GetElem(selected, n) to a metka, and a 0 ends one chain and starts the next. For
            // example, [1,2,0,3] gives "ЦЕПЬ=m1-m2;" and "ЦЕПЬ=m3;".
            if (do_struct) {
                System.Collections.Generic.List<int> tsep = el.Atsep;
                if (tsep.Count > 0) {
                    string tsepTxt = "";
                    retVal += @"{\par}{\cf2\b+СТРУКТУРА;}{\par}";
                    tsepTxt += @"    {\cf6\bЦЕПЬ}=";
                    for (int i = 0; i < tsep.Count; i++) {
                        if (tsep[i] != 0) {
                            i_Element tmpElem = bririnia.GetElem(selected, tsep[i]);
                            if (tmpElem != null) {
                                tsepTxt += tmpElem.metka + "-";
                            } else {
                                tsepTxt += "[error]-";
                            }
                        } else {
                            // Drops the trailing "-" left by the last metka before the chain is
                            // closed.
                            tsepTxt = tsepTxt.Remove(tsepTxt.Length - 1);
                            tsepTxt += ";{\\par}    {\\cf6\\bЦЕПЬ}=";
                        }
                    }
                    // Trims the last "-" of the final chain.
                    tsepTxt = tsepTxt.Remove(tsepTxt.Length - 1);
                    tsepTxt += @";{\par}";
                    if (do_struct_matrix) {
                        tsepTxt += @"{\cf6\bМАТРИЦА}=;{\par}";
                    }
                    retVal += tsepTxt;
                }
            }

            if (do_formuls) {
                retVal += @"{\par}{\cf2\b+ФОРМУЛЫ;}{\par}";
                // Writes every key of Aformula unchanged on its own line.
                int aformulaCnt = el.Aformula.Count;
                string frm = "";
                string[] aformula = new string[el.Aformula.Keys.Count];
                el.Aformula.Keys.CopyTo(aformula, 0);
                for (int i = 0; i < aformulaCnt; i++) {
                    string frmdrop = aformula[i];
                    frm += "   " + frmdrop + @";{\par}";
                }

                retVal += frm;
            }

            if (do_links) {
                retVal += @"{\par}{\cf2\b+ПОЛОЖЕНИЕ;}{\par}";
                string ln = "";
                // Index 0 is empty, so pms.type is used directly as the index.
                string[] actions = { "", "x", "y", "z", "ux", "uy", "uz" }; // пункты связи 1..6 (spmMSaction)
                foreach (int ms_id in bririnia.m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids()[selected]) {
                    i_MS ms = bririnia.m_MS.GetMS(ms_id);
                    // Each link prints as СВЯЗЬ=to-from using metkas, with id 0 written as "0",
                    // followed by one action=value pair for each PMS record.
                    if (ms.id_to == selected) {
                        continue; // связь объекта с первым элементом добавляет транслятор, в тексте модели ее нет
                    }
                    ln += @"  {\cf6\bСВЯЗЬ}=" + (ms.id_to == 0 ? "0" : bririnia.GetElem(ms.id_to).metka.Trim()) +
                            "-" + (ms.id_from == 0 ? "0" : bririnia.GetElem(ms.id_from).metka.Trim()) + ";";
                    foreach (i_PMS pms in bririnia.m_MS.GetPMS(ms_id)) {
                        string pmsVal = string.Format("{0:#0.#########}", pms.value).Replace(',', '.');
                        // A nonzero wwpms names a parameter by its 1-based position in parIds, and
                        // a negative value adds a minus sign. For example, -2 prints "-" followed
                        // by the name of parIds[1].
                        if (pms.wwpms != 0 && System.Math.Abs(pms.wwpms) <= parIds.Length) { // параметр мог быть удален
                            pmsVal = (pms.wwpms < 0 ? "-" : "") + bririnia.GetPar(parIds[System.Math.Abs(pms.wwpms) - 1]).name;
                        }
                        ln += @" {\cf12 " + actions[pms.type] + "}=" + pmsVal + ";";
                    }
                    ln += "{\\par}";
                }

                retVal += ln;
            }

            retVal += " }";

            return retVal;
        }

        /// <summary> Текст с экранированными для RTF символами \ { } </summary>
        static string rtfText(string text) {
            // Backslashes are escaped first so that the backslashes added for the braces are not
            // doubled again; for example, "a{b}" becomes "a\{b\}".
            return text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
        }

        /// <summary>
        /// Wraps text at maxLength by packing whole words greedily. Any resulting line that is
        /// still too long and contains hyphens is re-split after the hyphens. Lines are joined with
        /// Environment.NewLine and keep their trailing spaces.
        /// </summary>
        public string wrapString(string inputStr, int maxLength) {
            string retVal = string.Empty;
            int MAX_LENGTH = maxLength;
            string[] to_split = inputStr.Split(new char[] { ' ' });
            List<string> splitted_lines = new List<string>();
            string cur_line = string.Empty;

            foreach (string word in to_split) {
                // The test is strictly less-than. With max 6, "aa bb cc" gives "aa bb " (3+2=5<6)
                // and then "cc " (6+2=8 is not <6). A single word that is too long stays on its
                // own line.
                if ((cur_line.Length + word.Length) < MAX_LENGTH) {
                    cur_line = cur_line + word + ' ';
                } else {
                    if (cur_line.Length > 0) { // пустую строку (первое слово не короче MAX_LENGTH) не добавляем
                        splitted_lines.Add(cur_line);
                    }
                    cur_line = word + ' ';
                }
            }

            // The last line is always added.
            splitted_lines.Add(cur_line);
            List<string> splitted_lines2 = new List<string>();
            for (int i = 0; i < splitted_lines.Count; i++) {
                List<string> current_splitted = new List<string>();
                // Pieces are packed until the line reaches maxLength. With max 5, "abcdef-gh-ij "
                // splits into "abcdef-" and "gh-ij ", and a hyphen stays at the end of every piece
                // except the last.
                if ((splitted_lines[i].Length > MAX_LENGTH) && (splitted_lines[i].Contains("-"))) {
                    string[] split2 = splitted_lines[i].Split(new char[] { '-' });
                    string cur_str = string.Empty;
                    for (int j = 0; j < split2.Length; j++) {
                        if (cur_str.Length < MAX_LENGTH) {
                            cur_str = cur_str + split2[j];
                            if (j < split2.Length - 1) {
                                cur_str = cur_str + '-';
                            }
                        } else {
                            current_splitted.Add(cur_str);
                            cur_str = split2[j];
                            if (j < split2.Length - 1) {
                                cur_str = cur_str + '-';
                            }
                        }
                    }
                    current_splitted.Add(cur_str);
                } else {
                    current_splitted.Add(splitted_lines[i]);
                }
                splitted_lines2.AddRange(current_splitted);
            }
            // A line break goes between lines but not after the last one.
            for (int i = 0; i < splitted_lines2.Count; i++) {
                retVal = retVal + splitted_lines2[i];
                if (i < splitted_lines2.Count - 1) {
                    retVal = retVal + System.Environment.NewLine;
                }
            }



            return retVal;
        }

    }
}
