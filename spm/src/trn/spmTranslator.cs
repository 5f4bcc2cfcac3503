/*
 * Reads a text model file made of semicolon-separated directives and turns it, together with the
 * model files its elements refer to by code, into an spmDB of numbered named entries.
 * TranslateFromFilePath maps the available .spm files by name and calls Convert, which parses the
 * text through _parseModelLines and recursively loads and caches the child models. It then walks
 * the resulting object tree three times. MakeIndexes assigns 1-based ids, MakeReferences turns
 * link element labels into exemplar ids, and MakeSPMDB writes the records. The id counters and the
 * code, parameter and formula lists are passed by ref, so numbering runs on without gaps across
 * the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using obdera.spm.db;
using obdera.spm.stl;
using obdera.tools;

namespace obdera.spm.trn {

    /// <summary>
    /// Holds no state besides the logger; every step gets its working data through parameters, many
    /// of them by ref.
    /// </summary>
    public static class spmTranslator {

        /// <summary>
        /// The section of the model file now being parsed, switched by directives that start with
        /// '+'. Until the first such header the state is Undefined, and directives that contain '='
        /// match no branch and are dropped.
        /// </summary>
        enum ParseCase { Undefined, Object, Parameters, Elements, Formulas, Position, Structure, Table }

        /// <summary>
        /// Chooses the label Say prints and whether the message also goes to the log; Info is
        /// printed to the console only.
        /// </summary>
        enum MsgType { Error, Warning, Info }

        /// <summary>
        /// Shared logger for missing-file and Say error and warning messages.
        /// </summary>
        static LogMessagesManager _log = new LogMessagesManager(typeof(spmTranslator));

        /// <summary>
        /// Entry point. The order of the steps below matters: MakeReferences needs the exemplar ids
        /// from MakeIndexes, and MakeSPMDB reads every id and link set by both. enc is used for
        /// reading every model file, not only the root one.
        /// </summary>
        public static spmDB TranslateFromFilePath(string filePath, List<DirectoryInfo> additionalDirectories,
            System.Text.Encoding enc) {

            spmDB newDB = new spmDB();
            // A missing root file is reported and yields an empty spmDB whose DataBaseName is
            // never set.
            FileInfo _fi = new FileInfo(filePath);
            if (!_fi.Exists) {
                string _message = string.Format("[!!!] Ошибка: Файл \"{0}\" не существует!", filePath);
                _log.Error(_message);
                Console.WriteLine(_message);
                return newDB;
            }
            // The database takes the root file's name without its extension, e.g. "Car.spm" gives
            // "Car".
            newDB.DataBaseName = Path.GetFileNameWithoutExtension(_fi.FullName);

            // Среди "корневой" папки и дополнительных указанных папок
            // ищем файлы с расширением spm и строим "карту" путей к файлам
            Dictionary<string, FileInfo> _fileMap = new Dictionary<string, FileInfo>();
            // The root file's folder comes first, so on a name clash its files win over those of
            // the additional folders; within each folder the search includes all subfolders.
            List<DirectoryInfo> _dirs = new List<DirectoryInfo>();
            _dirs.Add(_fi.Directory);
            _dirs.AddRange(additionalDirectories);
            for (int i = 0; i < _dirs.Count; i++) {
                List<FileInfo> _fileInfos = new List<FileInfo>();
                _fileInfos.AddRange(_dirs[i].GetFiles("*.spm", SearchOption.AllDirectories));
                // Where the pattern match ignores case, both searches return the same files; the
                // ContainsKey check below keeps only the first FileInfo for each key.
                _fileInfos.AddRange(_dirs[i].GetFiles("*.SPM", SearchOption.AllDirectories));
                for (int j = 0; j < _fileInfos.Count; j++) {
                    // The key is the bare file name, which Convert later matches exactly against
                    // an element's code.
                    string _key = Path.GetFileNameWithoutExtension(_fileInfos[j].FullName);
                    if (!_fileMap.ContainsKey(_key)) {
                        _fileMap.Add(_key, _fileInfos[j]);
                    }
                }
            }

            // Получаем "спмШный" объект
            Dictionary<string, spmObject> cached_objs = new Dictionary<string, spmObject>();
            // The cache is shared by every recursive Convert call, so each referenced code is
            // parsed from disk only once.
            spmObject m = Convert(_fi, _fileMap, ref cached_objs, enc);

            // Рассчитываем индексы
            Say(0, 0, "Расчет индексов", MsgType.Info);
            // All counters start at 1, because 0 is written to the database as "none", e.g. a
            // parent id of 0 for the root or a first-child id of 0 for a leaf.
            int current_index = 1;              // Индекс для вершин и обозначений
            int current_par_index = 1;          // Индекс для параметров
            int current_pariden_index = 1;      // Индекс для Параметров(analog)
            int current_formula_index = 1;      // Индекс для формул
            int current_formulaAnalog_index = 1;// Индекс для формул всех аналогов
            int current_reference_index = 1;    // Индекс для связей
            int current_refItem_index = 1;      // Индекс для параметров связей
            // CodeList gives analog ids (position + 1 of a code), ParList holds "code|parameter
            // name" keys and ForList holds "code|formula" keys; their positions + 1 become the
            // analog-level ids.
            List<string> CodeList = new List<string>();
            List<string> ParList = new List<string>();
            List<string> ForList = new List<string>();
            MakeIndexes(ref m, ref CodeList, ref ParList, ref ForList, ref current_index, ref current_par_index, ref current_pariden_index, 
                ref current_formula_index, ref current_formulaAnalog_index, ref current_reference_index, ref current_refItem_index);
            // Рассчитываем связи
            Say(0, 0, "Расчет связей", MsgType.Info);
            // Runs only after indexing, because it copies IDexemplar values that MakeIndexes has
            // just assigned.
            MakeReferences(ref m);

            // Формируем раздел "структура"
            Say(0, 0, "Формирование разделов", MsgType.Info);
            // addedAnalogIDs makes the per-analog records be written once, from the first exemplar
            // met, and stlindex is the next free VERTEX slot, shared by every STL file loaded.
            List<int> addedAnalogIDs = new List<int>();
            int stlindex = 1;
            MakeSPMDB(ref newDB, ref m, ref addedAnalogIDs, ref stlindex);

            return newDB;
        }

        /// <summary>
        /// Assigns ids depth first. Children get their exemplar ids in their parent's call, before
        /// any recursion, so siblings are numbered one after another: a root with children A and B,
        /// where A has child C, gives root 1, A 2, B 3, C 4. The same applies to child parameters,
        /// so when the recursion reaches a child its own parameter loop finds them already numbered
        /// and skips them.
        /// </summary>
        static void MakeIndexes(ref spmObject sObj, ref List<string> CodeList, ref List<string> ParList, ref List<string> ForList, 
            ref int current_index, ref int current_par_index, ref int current_pariden_index, 
            ref int current_formula_index, ref int current_formulaAnalog_index,
            ref int current_reference_index, ref int current_refItem_index) {

            // True only when this object's code is met for the first time; that instance defines
            // the analog-level ids of its parameters and formulas, and later instances look the
            // ids up by key.
            bool _isFirstIt = false;
            // Only the root arrives here without an exemplar id; children received theirs in their
            // parent's call.
            if (sObj.IDexemplar <= 0) { 
                sObj.RESH = current_index;
                sObj.IDexemplar = current_index;
                current_index++;
            }

            // An object with a blank code is not registered and its IDanalog is left as it is, so
            // MakeSPMDB writes no analog record for it unless that value is positive.
            if (sObj.Code.Trim() != string.Empty) {
                if (!CodeList.Contains(sObj.Code)) {
                    CodeList.Add(sObj.Code);
                    _isFirstIt = true;
                }
                if (CodeList.Contains(sObj.Code)) {
                    // The analog id is the code's position in CodeList plus one; codes met in the
                    // order "a", "b", "a" give 1, 2, 1.
                    int _index = CodeList.IndexOf(sObj.Code);
                    sObj.IDanalog = _index + 1;
                }
            }

            for (int i = 0; i < sObj.Parameters.Count; i++) {
                // Parameters that already have a global id are left alone, so a parameter is never
                // renumbered.
                if (sObj.Parameters[i].IDglobal <= 0) {
                    sObj.Parameters[i].IDglobal = current_par_index;
                    current_par_index++;
                    // IDlocal is the 1-based position in this object's own parameter list, which
                    // link items refer to later.
                    sObj.Parameters[i].IDlocal = i + 1;
                    if (_isFirstIt) {
                        if (sObj.Parameters[i].IDglobalAnalog <= 0) {
                            // On the first instance each parameter takes the next analog-level id,
                            // and the counter advances for every parameter handled here.
                            sObj.Parameters[i].IDglobalAnalog = current_pariden_index;
                            string _pname = sObj.Code + "|" + sObj.Parameters[i].Name;
                            if (!ParList.Contains(_pname)) { ParList.Add(_pname); }
                            current_pariden_index++;
                        }
                    } else {
                        string _pname = sObj.Code + "|" + sObj.Parameters[i].Name;
                        // A later instance reuses the analog id stored for the same "code|name"
                        // key; without a match the value stays as it was.
                        if (ParList.Contains(_pname)) {
                            sObj.Parameters[i].IDglobalAnalog = ParList.IndexOf(_pname) + 1;
                        }
                    }
                }
            }

            // Formulas have no already-numbered check, so every formula of every object gets a
            // fresh global id, while its analog id follows the same first-instance or lookup rule
            // as the parameters.
            for (int i = 0; i < sObj.Formulas.Count; i++) {
                sObj.Formulas[i].IDglobal = current_formula_index;
                current_formula_index++;
                sObj.Formulas[i].IDlocal = i + 1;
                if (_isFirstIt) {
                    sObj.Formulas[i].IDglobalAnalog = current_formulaAnalog_index;
                    string _fname = sObj.Code + "|" + sObj.Formulas[i].Formula;
                    if (!ForList.Contains(_fname)) { ForList.Add(_fname); }
                    current_formulaAnalog_index++;
                } else {
                    string _fname = sObj.Code + "|" + sObj.Formulas[i].Formula;
                    if (ForList.Contains(_fname)) {
                        sObj.Formulas[i].IDglobalAnalog = ForList.IndexOf(_fname) + 1;
                    }
                }
            }

            for (int i = 0; i < sObj.Children.Count; i++) {
                // Children are numbered here, in list order, with the parent's exemplar id as
                // IDParent; a child's IDexemplar and RESH are always equal.
                sObj.Children[i].IDlocal = i + 1;
                sObj.Children[i].RESH = current_index;
                sObj.Children[i].IDexemplar = current_index;
                sObj.Children[i].IDParent = sObj.IDexemplar;
                // The first child keeps its default IDBackBrother; each later child points to the
                // sibling before it.
                if (i > 0) { sObj.Children[i].IDBackBrother = sObj.Children[i - 1].IDexemplar; }
                current_index++;
                // Child parameters get consecutive global ids here, together with their analog
                // ids: an existing "code|name" key is reused, otherwise a new id is taken and the
                // key is added.
                for (int j = 0; j < sObj.Children[i].Parameters.Count; j++) {
                    if (sObj.Children[i].Parameters[j].IDglobal <= 0) {
                        sObj.Children[i].Parameters[j].IDglobal = current_par_index;
                        current_par_index++;
                        sObj.Children[i].Parameters[j].IDlocal = j + 1;
                        if (sObj.Children[i].Parameters[j].IDglobalAnalog <= 0) {
                            string _pname = sObj.Children[i].Code + "|" + sObj.Children[i].Parameters[j].Name;
                            if (ParList.Contains(_pname)) {
                                sObj.Children[i].Parameters[j].IDglobalAnalog = ParList.IndexOf(_pname) + 1;
                            } else {
                                sObj.Children[i].Parameters[j].IDglobalAnalog = current_pariden_index;
                                current_pariden_index++;
                                ParList.Add(_pname);
                            }
                        }
                    }
                }
                // Проверим сцепки
                if (sObj.ChildrenParLinks.ContainsKey(sObj.Children[i].Metka)) {
                    // Applies the values the parent's Elements section gave this child, stored per
                    // child label in ChildrenParLinks. A text that parses as a number sets
                    // ValueFloat ("12,5" gives 12.5). A text equal to a parent parameter name sets
                    // LinkID to that parameter's global id. Anything else is stored as a string
                    // without its outer quotes. The parent's parameters were numbered earlier in
                    // this call, so the linked ids are already valid.
                    string[] _keys = new string[sObj.ChildrenParLinks[sObj.Children[i].Metka].Keys.Count];
                    sObj.ChildrenParLinks[sObj.Children[i].Metka].Keys.CopyTo(_keys, 0);
                    for (int j = 0; j < sObj.Children[i].Parameters.Count; j++) {
                        for (int k = 0; k < _keys.Length; k++) {
                            if (sObj.Children[i].Parameters[j].Name == _keys[k]) {
                                string _valueAsIs = sObj.ChildrenParLinks[sObj.Children[i].Metka][_keys[k]].Trim();
                                double _doubleValue = 0;
                                // Commas are turned into dots so that both "1,5" and "1.5" parse
                                // under the invariant culture.
                                if (double.TryParse(_valueAsIs.Replace(',', '.'), System.Globalization.NumberStyles.Float, 
                                    CultureInfo.InvariantCulture, out _doubleValue)) {
                                    sObj.Children[i].Parameters[j].ValueFloat = (float)_doubleValue;
                                    sObj.Children[i].Parameters[j].ValueUndefined = false;
                                } else {
                                    // поищем этот параметр среди родительских
                                    int _linkedParId = -1;
                                    // The first parent parameter with that exact name wins.
                                    for (int n = 0; n < sObj.Parameters.Count; n++) {
                                        if (sObj.Parameters[n].Name == _valueAsIs) {
                                            _linkedParId = sObj.Parameters[n].IDglobal;
                                            break;
                                        }
                                    }
                                    if (_linkedParId > 0) {
                                        sObj.Children[i].Parameters[j].LinkID = _linkedParId;
                                    } else {
                                        sObj.Children[i].Parameters[j].ValueString = _valueAsIs.TrimStart('\'').TrimEnd('\'');
                                        sObj.Children[i].Parameters[j].ValueUndefined = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Runs after all siblings have ids; the last child keeps its default IDNextBrother.
            for (int i = 0; i < sObj.Children.Count; i++) {
                if (i < sObj.Children.Count - 1) {
                    sObj.Children[i].IDNextBrother = sObj.Children[i + 1].IDexemplar;
                }
            }

            // Обработка связей объекта
            if (sObj.Positions.Count > 0) {   
                // Пропишем внутренние параметры и индексы
                for (int i = 0; i < sObj.Positions.Count; i++) {
                    // Each link gets the next reference id and each of its items the next item id,
                    // so the items of one link are numbered consecutively.
                    sObj.Positions[i].IDglobal = current_reference_index;
                    current_reference_index++;
                    for (int j = 0; j < sObj.Positions[i].Items.Count; j++) {
                        sObj.Positions[i].Items[j].IDglobal = current_refItem_index;
                        current_refItem_index++;
                        if (sObj.Positions[i].Items[j].ValueParName != string.Empty) {
                            // The leading minus is stripped for the lookup; the sign itself was
                            // kept in ValueParSign and is applied in MakeSPMDB.
                            string _parName = sObj.Positions[i].Items[j].ValueParName.TrimStart('-').Trim();
                            bool _paramFound = false;
                            // With no break, a later parameter of the same name overrides an
                            // earlier match. The id stored is local, the parameter's 1-based
                            // position in this object.
                            for (int k = 0; k < sObj.Parameters.Count; k++) {
                                if (sObj.Parameters[k].Name == _parName) {
                                    sObj.Positions[i].Items[j].ValueParIDlocal = sObj.Parameters[k].IDlocal;
                                    _paramFound = true;
                                }
                            }
                            if (!_paramFound) {
                                Say(0, 0, "Не удалось найти параметр \"" + _parName + "\" для связи: " +
                                    sObj.Positions[i].ReferenceAsIS, MsgType.Error);
                            }
                        }
                    }
                }

                // Добавим связь объекта с элементом, указанным первым в первой связи
                int _childIndex = 0;
                // Looks for the child whose label exactly equals the ToElement of the first link;
                // with no match the id stays 0.
                for (int i = 0; i < sObj.Children.Count; i++) {
                    if (sObj.Children[i].Metka == sObj.Positions[0].ToElement) {
                        _childIndex = sObj.Children[i].IDexemplar;
                        break;
                    }
                }

                // An extra link joins the object itself to that child. It is appended after the
                // loop above, so it has no items and takes the next reference id. Its ids are
                // already set, so MakeReferences leaves it untouched.
                spmMS _newPos = new spmMS();
                _newPos.ToElementID = sObj.IDexemplar;
                _newPos.FromElementID = _childIndex;
                _newPos.IDglobal = current_reference_index;
                current_reference_index++;
                sObj.Positions.Add(_newPos);
            }

            // Recursion starts only after every sibling has its id. A list element can't be passed
            // by ref, so it goes through a local and is stored back.
            for (int i = 0; i < sObj.Children.Count; i++) {
                spmObject c = sObj.Children[i];
                MakeIndexes(ref c, ref CodeList, ref ParList, ref ForList, 
                    ref current_index, ref current_par_index, ref current_pariden_index,
                    ref current_formula_index, ref current_formulaAnalog_index,
                    ref current_reference_index, ref current_refItem_index);
                sObj.Children[i] = c;
            }
        }

        /// <summary>
        /// Fills in the exemplar ids of every link whose two ids are both not positive, searching
        /// the labels from the object that owns the link, then repeats this for each child. An
        /// unmatched label yields the IDexemplar of a newly created spmObject.
        /// </summary>
        static void MakeReferences(ref spmObject sObj) {
            if (sObj.Positions.Count > 0) {
                for (int i = 0; i < sObj.Positions.Count; i++) {
                    if (sObj.Positions[i].ToElementID <= 0 && sObj.Positions[i].FromElementID <= 0) {
                        sObj.Positions[i].ToElementID = SearchSpmObjectByChain(sObj, sObj.Positions[i].ToElement).IDexemplar;
                        sObj.Positions[i].FromElementID = SearchSpmObjectByChain(sObj, sObj.Positions[i].FromElement).IDexemplar;
                    }
                }
            }
            for (int i = 0; i < sObj.Children.Count; i++) {
                spmObject c = sObj.Children[i];
                MakeReferences(ref c);
                sObj.Children[i] = c;
            }
        }

        /// <summary>
        /// Finds a descendant by a '&gt;'-separated chain of labels: "wheel&gt;hub" takes the first
        /// child labelled "wheel", then searches its children for "hub". The first matching label
        /// at each level is the only one tried. With no match a new empty spmObject is returned.
        /// </summary>
        static spmObject SearchSpmObjectByChain(spmObject startObject, string searchRule) {
            spmObject result = new spmObject();

            string[] _ruleParts = new string[0];
            if (searchRule.Contains(">")) {
                _ruleParts = searchRule.Split('>');
            } else {
                _ruleParts = new string[1];
                _ruleParts[0] = searchRule;
            }

            for (int i = 0; i < startObject.Children.Count; i++) {
                if (startObject.Children[i].Metka == _ruleParts[0]) {
                    if (_ruleParts.Length > 1) {
                        // The remaining parts are joined back with '>' so that the recursive call
                        // sees the same chain format, e.g. "a>b>c" continues as "b>c".
                        string _ruleValue = string.Empty;
                        for (int j = 1; j < _ruleParts.Length; j++) {
                            _ruleValue += _ruleParts[j];
                            if (j < _ruleParts.Length - 1) {
                                _ruleValue += ">";
                            }
                        }
                        result = SearchSpmObjectByChain(startObject.Children[i], _ruleValue);
                        break;
                    } else {
                        result = startObject.Children[i];
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads a binary STL file through the STL helper and writes each triangle as three
        /// consecutive VERTEX entries from stlstartindex. It returns the next free index and
        /// reports the bounding box of all vertices through the out values. Starting at 1 with two
        /// triangles writes 1 to 6 and returns 7. The bounds stay 0 when the file is missing, empty
        /// or holds no triangles.
        /// </summary>
        static int LoadSTL(spmDB db, int stlstartindex, string filePath, 
            out float maxx, out float minx, out float maxy, out float miny, out float maxz, out float minz) {
            int _index = stlstartindex;

            maxx = 0; minx = 0;
            maxy = 0; miny = 0;
            maxz = 0; minz = 0;

            if (new FileInfo(filePath).Exists) {
                byte[] stlarr = File.ReadAllBytes(filePath);
                if (stlarr.Length > 0) {
                    int trcount = STL.getTrianglesCount(stlarr);

                    List<STL.Triangle> trlist = STL.getTriangles(stlarr, trcount);

                    if (trlist.Count > 0) {
                        // The bounds start from the first vertex rather than from 0, so a model
                        // lying wholly at positive coordinates still gets a correct minimum.
                        maxx = trlist[0].Point1.X; minx = trlist[0].Point1.X;
                        maxy = trlist[0].Point1.Y; miny = trlist[0].Point1.Y;
                        maxz = trlist[0].Point1.Z; minz = trlist[0].Point1.Z;
                    }

                    for (int i = 0; i < trlist.Count; i++) {
                        spmDBManager.SetFloatArrayValue(db, "VERTEX", _index, new List<float>() { trlist[i].Point1.X, trlist[i].Point1.Y, trlist[i].Point1.Z });
                        _index++;
                        spmDBManager.SetFloatArrayValue(db, "VERTEX", _index, new List<float>() { trlist[i].Point2.X, trlist[i].Point2.Y, trlist[i].Point2.Z });
                        _index++;
                        spmDBManager.SetFloatArrayValue(db, "VERTEX", _index, new List<float>() { trlist[i].Point3.X, trlist[i].Point3.Y, trlist[i].Point3.Z });
                        _index++;

                        if (trlist[i].Point1.X > maxx) { maxx = trlist[i].Point1.X; }
                        if (trlist[i].Point2.X > maxx) { maxx = trlist[i].Point2.X; }
                        if (trlist[i].Point3.X > maxx) { maxx = trlist[i].Point3.X; }

                        if (trlist[i].Point1.Y > maxy) { maxy = trlist[i].Point1.Y; }
                        if (trlist[i].Point2.Y > maxy) { maxy = trlist[i].Point2.Y; }
                        if (trlist[i].Point3.Y > maxy) { maxy = trlist[i].Point3.Y; }

                        if (trlist[i].Point1.Z > maxz) { maxz = trlist[i].Point1.Z; }
                        if (trlist[i].Point2.Z > maxz) { maxz = trlist[i].Point2.Z; }
                        if (trlist[i].Point3.Z > maxz) { maxz = trlist[i].Point3.Z; }

                        if (trlist[i].Point1.X < minx) { minx = trlist[i].Point1.X; }
                        if (trlist[i].Point2.X < minx) { minx = trlist[i].Point2.X; }
                        if (trlist[i].Point3.X < minx) { minx = trlist[i].Point3.X; }

                        if (trlist[i].Point1.Y < miny) { miny = trlist[i].Point1.Y; }
                        if (trlist[i].Point2.Y < miny) { miny = trlist[i].Point2.Y; }
                        if (trlist[i].Point3.Y < miny) { miny = trlist[i].Point3.Y; }

                        if (trlist[i].Point1.Z < minz) { minz = trlist[i].Point1.Z; }
                        if (trlist[i].Point2.Z < minz) { minz = trlist[i].Point2.Z; }
                        if (trlist[i].Point3.Z < minz) { minz = trlist[i].Point3.Z; }
                    }
                }
            } else {
                // A missing file is reported and the start index is returned unchanged, so the
                // caller records zero entries.
                Say(0, 0, string.Format("Файл {0} не существует!", filePath), MsgType.Error);
            }

            return _index;
        }

        /// <summary>
        /// Writes one object and then, in pre-order, its subtree. Entries are keyed by the ids from
        /// MakeIndexes: exemplar data by IDexemplar, parameters by IDglobal, links by reference id
        /// and link items by item id. The ST* entries store a {count, first id} pair for each list,
        /// e.g. three parameters numbered 5, 6, 7 give {3, 5}.
        /// </summary>
        static void MakeSPMDB(ref spmDB db, ref spmObject sObj, ref List<int> addedAnalogIDs, ref int stlindex) {
            float maxx = 0, minx = 0, maxy = 0, miny = 0, maxz = 0, minz = 0;

            // Analog records come from the first exemplar of each analog reached in this walk and
            // are skipped for every later one.
            if (sObj.IDanalog > 0 && !addedAnalogIDs.Contains(sObj.IDanalog)) {

                // Пишем спец данные Аналогов
                spmDBManager.SetStringValue(db, "SPEC", sObj.IDanalog, sObj.Code);
                spmDBManager.SetIntValue(db, "ADAN", sObj.IDanalog, sObj.IDexemplar); //Индекс локального аналога
                spmDBManager.SetIntValue(db, "KWEL", sObj.IDanalog, sObj.Children.Count); //Кол-во дочерних элементов
                int _CountOfPars = sObj.Parameters.Count;
                // A pair of the parameter count and the analog id of the first parameter, or 0
                // when there are none; STFOR below has the same layout for formulas.
                int _startOfPars = 0; if (sObj.Parameters.Count > 0) { _startOfPars = sObj.Parameters[0].IDglobalAnalog; }
                spmDBManager.SetIntArrayValue(db, "STPRAN", sObj.IDanalog, new List<int>() { _CountOfPars, _startOfPars });
                for (int i = 0; i < sObj.Parameters.Count; i++) {
                    spmDBManager.SetStringValue(db, "IDEN", sObj.Parameters[i].IDglobalAnalog, sObj.Parameters[i].Name);
                    spmDBManager.SetIntValue(db, "TPPAR", sObj.Parameters[i].IDglobalAnalog, sObj.Parameters[i].Type);
                    spmDBManager.SetBoolValue(db, "KONPAR", sObj.Parameters[i].IDglobalAnalog, sObj.Parameters[i].Control);
                    spmDBManager.SetStringValue(db, "KMPR", sObj.Parameters[i].IDglobalAnalog, sObj.Parameters[i].Comment);
                }
                int _CountOfFor = sObj.Formulas.Count;
                int _startOfFor = 0; if (sObj.Formulas.Count > 0) { _startOfFor = sObj.Formulas[0].IDglobalAnalog; }
                spmDBManager.SetIntArrayValue(db, "STFOR", sObj.IDanalog, new List<int>() { _CountOfFor, _startOfFor });
                for (int i = 0; i < sObj.Formulas.Count; i++) {
                    spmDBManager.SetStringValue(db, "FOR", sObj.Formulas[i].IDglobalAnalog, sObj.Formulas[i].Formula);
                }

                addedAnalogIDs.Add(sObj.IDanalog);
            }

            // Пишем данные экземпляров
            spmDBManager.SetIntValue(db, "NRAN", sObj.IDexemplar, sObj.IDanalog); //Локальный аналог
            spmDBManager.SetIntValue(db, "RESH", sObj.IDexemplar, sObj.RESH);
            if (sObj.IDanalog > 0){
                // Counts the exemplars of each analog by reading the current value, adding one and
                // writing it back.
                int _IspanValue = spmDBManager.GetIntValue(db, "ispAN", sObj.IDanalog);
                _IspanValue++;
                spmDBManager.SetIntValue(db, "ispAN", sObj.IDanalog, _IspanValue);
            }
            spmDBManager.SetIntValue(db, "PRED", sObj.IDexemplar, sObj.IDParent);
            // SLED is first set to 0 and is replaced by the first child's id further down when
            // there are children, so leaves keep 0.
            spmDBManager.SetIntValue(db, "SLED", sObj.IDexemplar, 0);
            spmDBManager.SetIntValue(db, "SPPRED", sObj.IDexemplar, sObj.IDBackBrother);
            spmDBManager.SetIntValue(db, "SPSLED", sObj.IDexemplar, sObj.IDNextBrother);
            spmDBManager.SetStringValue(db, "NAME", sObj.IDexemplar, sObj.Name);
            spmDBManager.SetStringValue(db, "METEL", sObj.IDexemplar, sObj.Metka);
            spmDBManager.SetStringValue(db, "TIP", sObj.IDexemplar, sObj.Type);
            spmDBManager.SetStringValue(db, "TELO", sObj.IDexemplar, sObj.Solid);
            int _ParsCount = sObj.Parameters.Count;
            int _ParsStart = 0;

            // Запись парамов в БД
            for (int i = 0; i < sObj.Parameters.Count; i++) {
                // Для "stlbin" загружаем геометрию из файла и проставляем габариты
                if (sObj.Code == "stlbin" && sObj.Parameters[i].Name == "Файл") {
                    // For code "stlbin" the parameter named "Файл" holds the STL path; the
                    // geometry is loaded and the bound parameters are set before this parameter is
                    // written. Bound parameters placed before "Файл" were already written in
                    // earlier iterations and keep their previous values there.
                    int stlstart = stlindex;
                    stlindex = LoadSTL(db, stlindex, sObj.Parameters[i].ValueString, out maxx, out minx, out maxy, out miny, out maxz, out minz);
                    // The difference counts VERTEX entries, three per triangle: two triangles
                    // loaded from slot 10 give STLIDX {6, 10}.
                    int trcount = stlindex - stlstart;
                    spmDBManager.SetIntArrayValue(db, "STLIDX", sObj.IDexemplar, new List<int>() { trcount, stlstart });
                    for (int k = 0; k < sObj.Parameters.Count; k++) {
                        if (sObj.Parameters[k].Name == "MaxX") { sObj.Parameters[k].ValueFloat = maxx; }
                        if (sObj.Parameters[k].Name == "MaxY") { sObj.Parameters[k].ValueFloat = maxy; }
                        if (sObj.Parameters[k].Name == "MaxZ") { sObj.Parameters[k].ValueFloat = maxz; }
                        if (sObj.Parameters[k].Name == "MinX") { sObj.Parameters[k].ValueFloat = minx; }
                        if (sObj.Parameters[k].Name == "MinY") { sObj.Parameters[k].ValueFloat = miny; }
                        if (sObj.Parameters[k].Name == "MinZ") { sObj.Parameters[k].ValueFloat = minz; }
                    }
                }
                // An object's parameters were numbered in one loop, so the first IDglobal together
                // with the count covers them all.
                if (i == 0) { _ParsStart = sObj.Parameters[i].IDglobal; }
                spmDBManager.SetIntValue(db, "tipPAR", sObj.Parameters[i].IDglobal, sObj.Parameters[i].Type);
                // PAR and SAVPAR receive the same number, and ZPAR and svZPAR the same text, so
                // both copies start out equal.
                spmDBManager.SetFloatValue(db, "PAR", sObj.Parameters[i].IDglobal, sObj.Parameters[i].ValueFloat);
                spmDBManager.SetFloatValue(db, "SAVPAR", sObj.Parameters[i].IDglobal, sObj.Parameters[i].ValueFloat);
                spmDBManager.SetStringValue(db, "ZPAR", sObj.Parameters[i].IDglobal, sObj.Parameters[i].ValueString);
                spmDBManager.SetStringValue(db, "svZPAR", sObj.Parameters[i].IDglobal, sObj.Parameters[i].ValueString);
                // WWPAR holds the parent parameter's global id set from a link in MakeIndexes.
                spmDBManager.SetIntValue(db, "WWPAR", sObj.Parameters[i].IDglobal, sObj.Parameters[i].LinkID);
                spmDBManager.SetBoolValue(db, "PARUNDEF", sObj.Parameters[i].IDglobal, sObj.Parameters[i].ValueUndefined);
            }
            spmDBManager.SetIntArrayValue(db, "STPAR", sObj.IDexemplar, new List<int>() { _ParsCount, _ParsStart });

            // Запись каркаса в БД
            int positionsCount = sObj.Positions.Count;
            // positionsCount includes the extra object-to-child link that MakeIndexes appended.
            int positionsStart = 0;
            for (int i = 0; i < sObj.Positions.Count; i++) {
                if (i == 0) { positionsStart = sObj.Positions[i].IDglobal; }
                spmDBManager.SetIntArrayValue(db, "MS", sObj.Positions[i].IDglobal, new List<int>() {
                                sObj.Positions[i].ToElementID, sObj.Positions[i].FromElementID });
                int _pCount = sObj.Positions[i].Items.Count;
                int _pStart = 0;
                for (int j = 0; j < sObj.Positions[i].Items.Count; j++) {
                    if (j == 0) { _pStart = sObj.Positions[i].Items[j].IDglobal; }
                    // The item's action is stored as the integer value of its spmMSaction.
                    spmDBManager.SetIntValue(db, "TIPPMS", sObj.Positions[i].Items[j].IDglobal, (int)sObj.Positions[i].Items[j].Action);
                    int _valParId = sObj.Positions[i].Items[j].ValueParIDlocal;
                    // A negated parameter becomes a negative local id: "-L", where L is the
                    // object's second parameter, is stored as -2.
                    if (sObj.Positions[i].Items[j].ValueParSign == "-") {
                        _valParId = _valParId * (-1);
                    }
                    spmDBManager.SetIntValue(db, "WWPMS", sObj.Positions[i].Items[j].IDglobal, _valParId);
                    // PARMS holds the parsed number; for an item that names a parameter it holds
                    // whatever Value was left after the failed parse.
                    spmDBManager.SetFloatValue(db, "PARMS", sObj.Positions[i].Items[j].IDglobal, sObj.Positions[i].Items[j].Value);
                }
                spmDBManager.SetIntArrayValue(db, "STPMS", sObj.Positions[i].IDglobal, new List<int>() { _pCount, _pStart });
            }
            spmDBManager.SetIntArrayValue(db, "STMS", sObj.IDexemplar, new List<int>() { positionsCount, positionsStart });

            // Call it for all Children
            if (sObj.Children.Count > 0) {
                // Links the object to its first child before the recursion; each child then writes
                // its own sibling links.
                spmDBManager.SetIntValue(db, "SLED", sObj.IDexemplar, sObj.Children[0].IDexemplar);
                for (int i = 0; i < sObj.Children.Count; i++) {
                    spmObject c = sObj.Children[i];
                    MakeSPMDB(ref db, ref c, ref addedAnalogIDs, ref stlindex);
                    sObj.Children[i] = c;
                }
            }
        }

        // Конвертация из базы SPM-Viewer в базу SPM
        public static spmObject Convert(FileInfo fi, Dictionary<string, FileInfo> fileMap, ref Dictionary<string, spmObject> cachedObjs,
            System.Text.Encoding enc) {

            // Parses one model file, then replaces each child that has a code with a deep copy of
            // the model stored under that code, taken from the cache or loaded recursively. The
            // copy keeps its loaded type, parameters, formulas and subtree, but takes its label
            // and solid from the child and also its name when that is not blank. A child with an
            // empty code, or whose file isn't found, stays as parsed.
            Say(0, 0, "Файл " + fi.FullName, MsgType.Info);
            List<string> lines = new List<string>();
            StreamReader newReader = new StreamReader(fi.FullName, enc);
            while (!newReader.EndOfStream) {
                lines.Add(newReader.ReadLine());
            }
            newReader.Close();
            // The whole file is read into memory first, since the parser joins all lines before
            // splitting them into directives.
            spmObject m = _parseModelLines(lines);

            for (int i = 0; i < m.Children.Count; i++) {
                if (m.Children[i].Code != string.Empty) {
                    if (cachedObjs.ContainsKey(m.Children[i].Code)) {
                        // Every use gets its own deep copy, so the ids and values set later on one
                        // instance touch neither the cache nor other instances.
                        spmObject _cached = DeepCopy<spmObject>(cachedObjs[m.Children[i].Code]);
                        if (m.Children[i].Name.Trim() != string.Empty) {
                            _cached.Name = m.Children[i].Name;
                        }
                        _cached.Metka = m.Children[i].Metka;
                        _cached.Solid = m.Children[i].Solid;
                        m.Children[i] = _cached;
                    } else {
                        string _fileMapKey = m.Children[i].Code;
                        if (fileMap.ContainsKey(_fileMapKey)) {
                            spmObject _loaded_child = Convert(fileMap[_fileMapKey], fileMap, ref cachedObjs, enc);
                            // When the loaded file declares a different code, the file-name key
                            // takes its place, so the cache and the analog lookup use the key the
                            // parent referred to.
                            if (m.Children[i].Code != _loaded_child.Code) {
                                Say(0, 0, string.Format("Имя файла ({0}) не соответствует коду объекта ({1})! Будет использовано имя файла!",
                                    _fileMapKey, _loaded_child.Code), MsgType.Error);
                                _loaded_child.Code = m.Children[i].Code;
                            }
                            // Cached under the child's code; later children with the same code
                            // take the cache branch above.
                            cachedObjs.Add(m.Children[i].Code, _loaded_child);
                            spmObject _cached = DeepCopy<spmObject>(_loaded_child);
                            if (m.Children[i].Name.Trim() != string.Empty) {
                                _cached.Name = m.Children[i].Name;
                            }
                            _cached.Metka = m.Children[i].Metka;
                            _cached.Solid = m.Children[i].Solid;
                            m.Children[i] = _cached;
                        } else {
                            // The child stays as parsed, with its code and without the loaded
                            // parameters or subtree.
                            Say(0, 0, "Не получается найти файл: " + _fileMapKey, MsgType.Error);
                        }
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Copies an object graph by a BinaryFormatter round trip through memory, so T and
        /// everything it references must be marked serializable. The result shares no references
        /// with the source.
        /// </summary>
        public static T DeepCopy<T>(T other) {
            using (MemoryStream ms = new MemoryStream()) {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, other);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }

        /// <summary>
        /// Prints a message as "[Стр.: 0012, Поз.: 0005] label: text", with line and position
        /// padded to four digits. Info messages replace the position with the time of day to the
        /// millisecond. Errors and warnings also go to the log.
        /// </summary>
        private static void Say(int line, int pos, string msg, MsgType mt) {
            string t = "     Сообщение";
            if (mt == MsgType.Error) { t = "        Ошибка"; }
            if (mt == MsgType.Warning) { t = "Предупреждение"; }
            if (mt == MsgType.Info) { t = "    Информация"; }
            string m = string.Format("[Стр.: {0:0000}, Поз.: {1:0000}] {2}: {3}", line, pos, t, msg);
            if (mt == MsgType.Info) {
                DateTime dtn = DateTime.Now;
                m = string.Format("[----TRN-->{0:00}:{1:00}:{2:00}.{3:000}] {4}: {5}", dtn.Hour, dtn.Minute, dtn.Second, dtn.Millisecond, t, msg);
            }
            if (mt == MsgType.Error) { _log.Error(m); }
            if (mt == MsgType.Warning) { _log.Warn(m); }
            Console.WriteLine(m);
        }

        private static string _removeComment(string inputStr) {
            string rstr = inputStr;
            // Without any quote the text before the first '!' is kept.
            if (inputStr.Contains("!") && !inputStr.Contains("'")) {
                rstr = inputStr.Split('!')[0];
            }
            // Комментарий начинается с первого '!' вне кавычек
            if (inputStr.Contains("!") && inputStr.Contains("'")) {
                // Splitting on quotes puts text outside quotes at even positions and quoted text
                // at odd ones, which _isFirst tracks. Only a '!' outside quotes cuts the line, and
                // each quote is put back. "a='x!y' ! c" becomes "a='x!y' ". A line with quotes but
                // no '!' is returned as it is.
                rstr = string.Empty;
                string[] sp = inputStr.Split('\'');
                bool _isFirst = true;
                for (int i = 0; i < sp.Length; i++) {
                    if (sp[i].Contains("!") & _isFirst) {
                        rstr += sp[i].Split('!')[0];
                        break;
                    }
                    rstr += sp[i];
                    if (i < sp.Length - 1) {
                        rstr += "'";
                    }
                    if (_isFirst) {
                        _isFirst = false;
                    } else {
                        _isFirst = true;
                    }
                }
            }
            return rstr;
        }

        /// <summary>
        /// Counts how many times the character occurs in the string; used to tell a lone quote from
        /// a quoted pair.
        /// </summary>
        private static int _countSymbolInString(string str, char ch) {
            int rsl = 0;
            for (int i = 0; i < str.Length; i++) {
                if (str[i] == ch) { rsl++; }
            }
            return rsl;
        }

        /// <summary>
        /// Joins back the pieces of a ';' split that belong inside quotes. A piece with exactly one
        /// quote toggles the quoted state, while pieces with none or two or more leave it as it is.
        /// ["a='x", "y'", "b=1"] becomes "a='x;y'" and "b=1". Text after a quote that never closes
        /// is not added to the result.
        /// </summary>
        private static List<string> _prepareDirectives(string[] splitted_directives) {
            List<string> rsl = new List<string>();
            string _directive = string.Empty;
            bool _inQuotes = false;
            for (int i = 0; i < splitted_directives.Length; i++) {
                // внутри кавычек возвращаем ';' на место
                if (_inQuotes) {
                    // The ';' lost in the split is restored only between pieces that are inside
                    // quotes.
                    _directive += ";";
                }
                if (splitted_directives[i].Contains("'") && _countSymbolInString(splitted_directives[i], '\'') < 2) {
                    if (_inQuotes) { _inQuotes = false; } else { _inQuotes = true; }
                    _directive += splitted_directives[i];
                } else {
                    _directive += splitted_directives[i];
                }
                // A directive is complete only once the quoted state is closed.
                if (!_inQuotes) {
                    rsl.Add(_directive);
                    _directive = string.Empty;
                }
            }
            return rsl;
        }

        /// <summary>
        /// Turns comment-free model text into a single spmObject through a section state machine.
        /// Lines are joined without separators, so line breaks don't end directives; only ';' does,
        /// and a directive may span lines. Object fields, parameters, formulas, elements with their
        /// parameter links, and links are filled from their sections, while Structure and Table
        /// content is dropped.
        /// </summary>
        private static spmObject _parseModelLines(List<string> inputLines) {
            // нужно убрать комменты
            for (int i = 0; i < inputLines.Count; i++) {
                // The list passed in is changed in place.
                inputLines[i] = _removeComment(inputLines[i]);
            }
            // Нужно пересобрать строки базы
            string _allText = string.Empty;
            // Cumulative character counts per line, e.g. line lengths 10 and 5 give [10, 15]; used
            // only to place messages.
            List<int> intLines = new List<int>(); // накопленное количество символов по строкам
            int _charsCount = 0; // Количество символов
            for (int i = 0; i < inputLines.Count; i++) {
                _charsCount += inputLines[i].Length;
                intLines.Add(_charsCount); // добавляем количество прочитанных символов
                // No newline is added, so the end of one line runs straight into the start of the
                // next.
                _allText += inputLines[i];
            }
            // Разбиваем на структурные директивы 
            List<string> directives = _prepareDirectives(_allText.Split(';'));

            // Далее сканируем и переносим в обьекты
            spmObject rsl = new spmObject();
            // currentChild and currentMS hold the element or link being built; each is added to
            // the result when the next one starts, when a section changes or at the end.
            ParseCase current_pcase = ParseCase.Undefined;
            spmObject currentChild = null;
            spmMS currentMS = null;

            for (int i = 0; i < directives.Count; i++) {
                //  Тут все вычисляется индексы положения обработки строки в файле
                string directive = directives[i].TrimStart().TrimEnd();
                // Empty pieces, such as the one after a trailing ';', are skipped.
                if (directive == string.Empty) { continue; } // Skip empty 
                // Estimates the line and column of this directive from the directive lengths plus
                // one for each removed ';'; the values appear only in messages.
                int pos = 0;
                int lineIndex = intLines.Count - 1; // директива доходит до конца файла
                for (int j = 0; j <= i; j++) {
                    pos += directives[j].Length;
                    if (directives[j].Trim() != string.Empty) { pos++; }
                }
                for (int j = 0; j < intLines.Count; j++) {
                    if (intLines[j] > pos) {
                        lineIndex = j - 1;
                        break;
                    }
                }
                if (lineIndex < 0) { lineIndex = 0; }
                pos = intLines[lineIndex] - pos;

                // A header first adds the pending element or link to the result, then switches
                // section. Headers are matched whole after lower-casing, in Russian or English; an
                // unknown header keeps the current section.
                if (directive.StartsWith("+")) {
                    // Переключение режимов разбора
                    if (current_pcase == ParseCase.Elements && currentChild != null) { rsl.Children.Add(currentChild); }
                    if (current_pcase == ParseCase.Position && currentMS != null) { rsl.Positions.Add(currentMS); }
                    if (directive.ToLower().Trim() == "+объект" || directive.ToLower().Trim() == "+об\"ект" || directive.ToLower().Trim() == "+object") {
                        current_pcase = ParseCase.Object;
                    }
                    if (directive.ToLower().Trim() == "+элементы" || directive.ToLower().Trim() == "+elements") {
                        current_pcase = ParseCase.Elements;
                    }
                    if (directive.ToLower().Trim() == "+положение" || directive.ToLower().Trim() == "+position") {
                        current_pcase = ParseCase.Position;
                    }
                    if (directive.ToLower().Trim() == "+параметры" || directive.ToLower().Trim() == "+parameters") {
                        current_pcase = ParseCase.Parameters;
                    }
                    if (directive.ToLower().Trim() == "+формулы" || directive.ToLower().Trim() == "+formulas" || directive.ToLower().Trim() == "+formulae") {
                        current_pcase = ParseCase.Formulas;
                    }
                    if (directive.ToLower().Trim() == "+структура" || directive.ToLower().Trim() == "+structure") {
                        current_pcase = ParseCase.Structure;
                    }
                    if (directive.ToLower().Trim() == "+таблица" || directive.ToLower().Trim() == "+table") {
                        current_pcase = ParseCase.Table;
                    }
                    continue; //Next
                }
                // Any other directive needs '='; without it an error is reported and the directive
                // is skipped.
                if (!directive.Contains("=")) {
                    if (!directive.StartsWith("+")) {
                        Say(lineIndex + 1, pos, @"Не найден символ '='", MsgType.Error);
                    }
                    continue;
                }
                // Выделим левую и правую часть разделенную символом '='
                string[] splitL_R = directive.Split('=');
                // Only the first '=' separates field and value; the rest is joined back, so
                // "f=a=b" gives field "f" and value "a=b", which formulas rely on.
                if (splitL_R.Length > 2) {
                    for (int j = 2; j < splitL_R.Length; j++) {
                        splitL_R[1] += @"=" + splitL_R[j];
                    }
                }
                // Field names are compared in lower case, but the original field is kept for
                // parameter names and link keys.
                string field = splitL_R[0].Trim();
                string _dField = field.ToLower();
                string fieldValue = splitL_R[1].Trim();

                // Продолжим разбор
                if (current_pcase == ParseCase.Object) {
                    // A later code overwrites an earlier one, while type and name keep the first
                    // value that isn't blank.
                    if (_dField == "код" || _dField == "code") {
                        rsl.Code = fieldValue;
                    }
                    if (_dField == "тип" || _dField == "type") {
                        if (rsl.Type.Trim() == string.Empty) { rsl.Type = fieldValue; }
                    }
                    if (_dField == "имя" || _dField == "name") {
                        if (rsl.Name.Trim() == string.Empty) { rsl.Name = fieldValue; }
                    }
                }
                // In the Elements section "элемент" or "element" starts a new child; code, name,
                // type and solid fill in the current child; properties are accepted and ignored.
                // Every other key is stored as a value for the current child's parameter of that
                // name.
                if (current_pcase == ParseCase.Elements) {
                    // Найден элемент
                    if (_dField == "элемент" || _dField == "element") {
                        // Безусловно добавляем если уже был объявлен другой элемент
                        if (currentChild != null) { rsl.Children.Add(currentChild); }
                        currentChild = new spmObject();
                        // Метка элемента не должна содержать символ '-'
                        // если он есть, то нужно ругнуться и убрать
                        if (fieldValue.Contains("-")) {
                            // Labels can't hold '-' because link directives split on it; the label
                            // is cut at the first '-', e.g. "arm-1" becomes "arm".
                            Say(lineIndex + 1, pos, @"Нельзя использовать символ '-' в значении метки элемента", MsgType.Warning);
                            fieldValue = fieldValue.Split('-')[0];
                        }
                        // A child is only added to the result when the next element, a header or
                        // the end of the text arrives.
                        currentChild.Metka = fieldValue; continue;
                    }
                    if (_dField == "код" || _dField == "code") {
                        if (currentChild == null) { Say(lineIndex + 1, pos, "Элемент не объявлен!", MsgType.Error); continue; }
                        currentChild.Code = fieldValue; continue;
                    }
                    if (_dField == "имя" || _dField == "name") {
                        if (currentChild == null) { Say(lineIndex + 1, pos, "Элемент не объявлен!", MsgType.Error); continue; }
                        currentChild.Name = fieldValue; continue;
                    }
                    if (_dField == "тип" || _dField == "type") {
                        if (currentChild == null) { Say(lineIndex + 1, pos, "Элемент не объявлен!", MsgType.Error); continue; }
                        currentChild.Type = fieldValue; continue;
                    }
                    if (_dField == "тело" || _dField == "solid") {
                        if (currentChild == null) { Say(lineIndex + 1, pos, "Элемент не объявлен!", MsgType.Error); continue; }
                        currentChild.Solid = fieldValue; continue;
                    }
                    if (_dField == "свойства" || _dField == "properties" || _dField == "property") {
                        if (currentChild == null) { Say(lineIndex + 1, pos, "Элемент не объявлен!", MsgType.Error); continue; }
                        continue;
                    }
                    // Проверка внешней сцепки, например, Земля40000!2='File:BigSphere.stl'
                    if (currentChild == null) { Say(lineIndex + 1, pos, "Элемент не объявлен!", MsgType.Error); continue; }
                    // Values are kept per child label and per parameter name as written; a
                    // repeated name overwrites the earlier value.
                    if (rsl.ChildrenParLinks.ContainsKey(currentChild.Metka)) {
                        if (rsl.ChildrenParLinks[currentChild.Metka].ContainsKey(field)) {
                            rsl.ChildrenParLinks[currentChild.Metka][field] = fieldValue;
                        } else {
                            rsl.ChildrenParLinks[currentChild.Metka].Add(field, fieldValue);
                        }
                    } else {
                        Dictionary<string, string> _newd = new Dictionary<string, string>();
                        _newd.Add(field, fieldValue);
                        rsl.ChildrenParLinks.Add(currentChild.Metka, _newd);
                    }
                    continue;
                }
                // A parameter is written as "name(type:comment)=value". A leading '+' in the
                // comment sets Control, e.g. "L(n:+length)=2,5" gives name "L", type 1, Control
                // true, comment "length" and value 2.5. Without ':' the whole parenthesised text
                // is the comment and the type stays 1. The name before '(' is not trimmed.
                if (current_pcase == ParseCase.Parameters) {
                    int _parType = 1;
                    string _parName = string.Empty;
                    string _parComm = string.Empty;
                    bool _control = false;
                    string _valueString = string.Empty;
                    float _valueFloat = 0;
                    bool _undefined = false;
                    // Проверяем, есть ли комментарий, и есть ли тип параметра
                    if (field.Contains("(") && field.Contains(")")) {
                        string[] _splitpar = field.Split('(');
                        _parName = _splitpar[0];
                        _parComm = _splitpar[1].Split(')')[0];
                        // The letter before ':' picks the type code; an unknown letter keeps 1.
                        if (_parComm.Contains(":")) {
                            string[] _parcomspl = _parComm.Split(':');
                            string _ptype = _parcomspl[0].Trim().ToLower();
                            if (_ptype == "ч" || _ptype == "n") { _parType = 1; } //number
                            if (_ptype == "р") { _parType = 2; } //Real
                            if (_ptype == "п") { _parType = 3; } //Logic
                            if (_ptype == "т" || _ptype == "t") { _parType = 4; } //string
                            if (_ptype == "ф" || _ptype == "f") { _parType = 5; } //Formula
                            if (_ptype == "м" || _ptype == "m") { _parType = 6; } //Mass
                            if (_ptype == "w") { _parType = 7; } //Power
                            if (_ptype == "c") { _parType = 8; } //Cost
                            if (_ptype == "s") { _parType = 9; } //Square
                            _parComm = _parcomspl[1].Trim();
                        }
                        if (_parComm.StartsWith("+")) {
                            _control = true; _parComm = _parComm.TrimStart('+').Trim();
                        }
                    } else {
                        _parName = field.Trim();
                    }
                    // Проверяем формат значения
                    if (fieldValue == string.Empty) { _undefined = true; }
                    else if (fieldValue.Contains("'")) {
                        // An empty value marks the parameter undefined. Any quote makes it a
                        // string parameter (type 4), whatever type was declared.
                        _parType = 4;
                        fieldValue = fieldValue.TrimStart('\'').TrimEnd('\'');
                        _valueString = fieldValue;
                    } else if (_parType == 1 || _parType == 2 || _parType == 3 || _parType == 6 || _parType == 7 || _parType == 8 || _parType == 9) {
                        // Number-like types parse with either ',' or '.' as decimal separator; a
                        // failed parse is reported and leaves the parameter undefined with value
                        // 0.
                        try {
                            _valueFloat = float.Parse(fieldValue.Replace(',', '.'), CultureInfo.InvariantCulture);
                        } catch (Exception e) {
                            Say(lineIndex, pos, string.Format("Ошибка установки значения для параметра \"{0}\" типа {1}: {2}",
                                _parName, _parType, e.Message), MsgType.Error);
                            _undefined = true;
                        }
                    } else {
                        // Types 4 and 5 keep the unquoted text as it is.
                        _valueString = fieldValue;
                    }
                    spmParameter par = new spmParameter();
                    par.Name = _parName; par.Comment = _parComm; par.Control = _control;
                    par.Type = _parType; par.ValueString = _valueString;
                    par.ValueFloat = _valueFloat; par.ValueUndefined = _undefined;
                    rsl.Parameters.Add(par);
                    continue;
                }
                if (current_pcase == ParseCase.Formulas) {
                    spmFormula newf = new spmFormula();
                    // A formula is stored as "left=right" with both sides trimmed, e.g. " a = b+1
                    // " becomes "a=b+1".
                    newf.Formula = field.Trim() + "=" + fieldValue.Trim();
                    rsl.Formulas.Add(newf);
                    continue;
                }
                // A link is written as "link=to-from" and is followed by its offset items. Only
                // the first two parts of the split are used, so "a-b-c" gives "a" and "b". Without
                // '-' an error is reported, but the new link stays current with empty labels.
                if (current_pcase == ParseCase.Position) {
                    // Связь задается в виде "связь=элемент1-элемент2",
                    // далее идут смещения X, Y, Z, UX, UY, UZ
                    if (_dField == "связь" || _dField == "ref" || _dField == "reference" || _dField == "link") {
                        // Добавляем к элементу, потому что уже есть другая связь
                        if (currentMS != null) { rsl.Positions.Add(currentMS); }
                        currentMS = new spmMS();
                        currentMS.ReferenceAsIS = fieldValue;
                        if (!fieldValue.Contains("-")) {
                            Say(lineIndex + 1, pos, "Отсутствует символ '-' в описании связи", MsgType.Error); continue;
                        }
                        string[] sp = fieldValue.Split('-');
                        currentMS.ToElement = sp[0];
                        currentMS.FromElement = sp[1]; continue;
                    }
                    if (currentMS == null) { Say(lineIndex + 1, pos, "Связь не описана!", MsgType.Error); continue; }
                    // Item keys x, y, z, ux, uy and uz set the action; x and y may be written with
                    // Latin or Cyrillic letters. Any other key gives an undefined action, and the
                    // item is still added.
                    spmMSitem nitem = new spmMSitem();
                    nitem.Action = spmMSaction.undefined;
                    if (_dField == "x" || _dField == "х") { nitem.Action = spmMSaction.shiftX; } // английская x - русская x
                    if (_dField == "y" || _dField == "у") { nitem.Action = spmMSaction.shiftY; } // английская y - русская у
                    if (_dField == "z") { nitem.Action = spmMSaction.shiftZ; }
                    if (_dField == "ux") { nitem.Action = spmMSaction.rotateX; }
                    if (_dField == "uy") { nitem.Action = spmMSaction.rotateY; }
                    if (_dField == "uz") { nitem.Action = spmMSaction.rotateZ; }
                    nitem.ValueAsIs = fieldValue;
                    // A leading '-' is noted for both numbers and parameter names, so "x=-L" has
                    // sign "-" and the parameter name "-L", which MakeIndexes strips and resolves
                    // to L.
                    if (fieldValue.StartsWith("-")) { nitem.ValueParSign = "-"; }
                    try {
                        nitem.Value = float.Parse(fieldValue.Replace(',', '.'), CultureInfo.InvariantCulture);
                    } catch (Exception) {
                        // Выцепляем значение, как параметр
                        nitem.ValueParName = fieldValue;
                    }
                    currentMS.Items.Add(nitem);
                    continue;
                }
                // Table content is skipped entirely.
                if (current_pcase == ParseCase.Table) {
                    // Просто проигнорирую эту секцию, так как передача таблиц не нужна
                    continue;
                }
            }
            // The element or link still pending from the last section is added here, since no
            // further header arrives to add it.
            if (current_pcase == ParseCase.Elements && currentChild != null) { rsl.Children.Add(currentChild); }
            if (current_pcase == ParseCase.Position && currentMS != null) { rsl.Positions.Add(currentMS); }
            return rsl;
        }
    }
}
