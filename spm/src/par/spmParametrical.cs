/*
 * Resolves parameter values stored in the database by repeating two passes until nothing changes:
 * copying values along parent-child parameter links, and evaluating text formulas with
 * ReversePolishNotation. Perform collects all links once into _par_links and then loops. In each
 * round PerformBalanceParLinks copies a defined value to the undefined end of each link and keeps
 * only the links still unresolved. CalculateSPD then evaluates the formulas reachable from
 * start_id, writes the results into PAR, clears PARUNDEF and returns the formulas that still lack
 * inputs. The loop ends when both counts reach zero or a round leaves both unchanged.
 */
using obdera.spm.db;
using obdera.tools;

namespace obdera.spm.par
{
    public class spmParametrical
    {
        /// <summary>
        /// When set, each formula, its inputs and its result are also traced to the console.
        /// </summary>
        private bool _debug;
        private LogMessagesManager _log;

        /// <summary>
        /// Filled by CollectAllLinks and replaced by each balancing pass with only the links that
        /// are still unresolved.
        /// </summary>
        private List<ParameterLink> _par_links;

        /// <summary>
        /// Класс описывает алгоритм расчета параметрических формул и передачи параметров
        /// </summary>
        /// <param name="debug">Писать отладочную информацию в консоль</param>
        public spmParametrical(
            bool debug)
        {
            _debug = debug;
            _log = new LogMessagesManager(typeof(spmParametrical));
            _par_links = new List<ParameterLink>();
        }

        private void SayInfo(string msg)
        {
            DateTime dt = DateTime.Now;
            // The prefix holds zero-padded hours, minutes and seconds plus three-digit
            // milliseconds; the same text goes to both the log and the console.
            string res_msg = String.Format("[----PAR-->{0:00}:{1:00}:{2:00}.{3:000}] {4}: {5}", 
                dt.Hour, dt.Minute, dt.Second, dt.Millisecond,
                    "    Информация", msg);
            _log.Info(res_msg);
            Console.WriteLine(res_msg);
        }

        private void SayError(string msg)
        {
            DateTime dt = DateTime.Now;
            string res_msg = String.Format("[----PAR-->{0:00}:{1:00}:{2:00}.{3:000}] {4}: {5}",
                dt.Hour, dt.Minute, dt.Second, dt.Millisecond,
                    "        Ошибка", msg);
            _log.Error(res_msg);
            Console.WriteLine(res_msg);
        }

        private void CollectAllLinks(spmDB db)
        {
            List<ParameterLink> links = new List<ParameterLink>();
            // Every index from 1 up to the NRAN maximum, inclusive, is treated as an itemGlobalID.
            // A maximum of 0 or less yields no links.
            int max_razdel = spmDBManager.GetRazdelMaxIndex(db, "NRAN");
            for (int i = 1; i <= max_razdel; i++)
            {
                links.AddRange(CollectParameterLinks(db, i));
            }
            // The list is replaced rather than appended to, so a second call rebuilds it from
            // scratch.
            _par_links = links;
        }



        public void PerformBalanceParLinks(spmDB db)
        {
            List<ParameterLink> updated_par_links = new List<ParameterLink>();

            for (int i = 0; i < _par_links.Count; i++)
            {
                bool parentUndef = spmDBManager.GetBoolValue(db, "PARUNDEF", _par_links[i].ParentParID);
                bool childUndef = spmDBManager.GetBoolValue(db, "PARUNDEF", _par_links[i].ChildParID);
                // A link whose two ends are both defined skips this block and is dropped without
                // comparing the values.
                if (childUndef || parentUndef)
                {

                    // Example: parent defined as 5 and child undefined gives a child of 5 with its
                    // flag cleared, and the link is then dropped. When both ends are undefined,
                    // nothing is copied.
                    if (childUndef && !parentUndef)
                    {
                        float fv = spmDBManager.GetFloatValue(db, "PAR", _par_links[i].ParentParID);
                        spmDBManager.SetFloatValue(db, "PAR", _par_links[i].ChildParID, fv);
                        spmDBManager.SetBoolValue(db, "PARUNDEF", _par_links[i].ChildParID, false);
                    }

                    if(!childUndef && parentUndef) 
                    {
                        float fv = spmDBManager.GetFloatValue(db, "PAR", _par_links[i].ChildParID);
                        spmDBManager.SetFloatValue(db, "PAR", _par_links[i].ParentParID, fv);
                        spmDBManager.SetBoolValue(db, "PARUNDEF", _par_links[i].ParentParID, false);
                    }


                    // The flags are read again after the copy, so a link survives only if an end
                    // is still undefined, which happens when both ends were undefined.
                    parentUndef = spmDBManager.GetBoolValue(db, "PARUNDEF", _par_links[i].ParentParID);
                    childUndef = spmDBManager.GetBoolValue(db, "PARUNDEF", _par_links[i].ChildParID);
                    if (childUndef || parentUndef)
                    {
                        updated_par_links.Add(_par_links[i]);
                    }
                }
            }

            _par_links = updated_par_links;
        }





        #region Простая корректировка
        public void Perform(spmDB db, int start_id)
        {
            bool repeat = true;
            int counter = 1;
            // The -1 starting values make the first round run both passes. After that, a pass is
            // skipped once its count has reached zero.
            int prev_links_cnt = -1;
            int prev_spd_cnt = -1;
            CollectAllLinks(db);
            while (repeat)
            {
                if (prev_links_cnt != 0)
                {
                    PerformBalanceParLinks(db);
                }
                Dictionary<int, List<int>> unresolved_spd = new Dictionary<int, List<int>>();
                if (prev_spd_cnt != 0)
                {
                    unresolved_spd = CalculateSPD(db, start_id);
                }
                SayInfo(String.Format("Итерация {0}: осталось {1} праметров и {2} элементов"
                                            , counter, _par_links.Count, unresolved_spd.Keys.Count));
                if (_par_links.Count == 0 && unresolved_spd.Keys.Count == 0)
                {
                    repeat = false;
                }
                // Stalling is judged by counts only. If round 3 leaves 2 links and 1 element, the
                // same as round 2, the loop stops with an error.
                if (repeat && _par_links.Count == prev_links_cnt && unresolved_spd.Keys.Count == prev_spd_cnt)
                {
                    repeat = false;
                    SayError(String.Format("Итерация {0} не принесла результата, завершаем", counter));
                }
                prev_links_cnt = _par_links.Count;
                prev_spd_cnt = unresolved_spd.Keys.Count;
                counter++;
            }
            SayInfo("Расчет завершен");
        }

        /// <summary>
        /// Returns the ChildParID of each link whose ParentElemID matches, searching only the links
        /// still in _par_links.
        /// </summary>
        private List<int> SearchChild(int parentElemID)
        {
            List<int> ret = new List<int>();
            var s = _par_links.Where(e => e.ParentElemID == parentElemID);
            foreach ( var parlink in s )
            {
                ret.Add( parlink.ChildParID );
            }
            return ret;
        }

        /// <summary>
        /// Logs the parent and child parameter ids of each link in the given list.
        /// </summary>
        public void PrintTestStat(List<ParameterLink> par_list)
        {
            for (int i = 0; i < par_list.Count; i++)
            {
                SayInfo("ParentParID=" + par_list[i].ParentParID.ToString() + "; ChildParID=" + par_list[i].ChildParID.ToString() + ";");
            }
        }

        #endregion



        #region Формулы и связи между параметрами

        public class FormulaLink
        {
            public int LeftParID { get; set; }
            public int RightParID { get; set; }

            public FormulaLink() 
            {
                // Both sides start at -1.
                LeftParID = -1;
                RightParID = -1;
            }
        }

        /// <summary>
        /// Ties a child parameter slot to the parent parameter it takes its value from, together
        /// with the element each one belongs to; -1 marks a side that is not set.
        /// </summary>
        public class ParameterLink
        {
            public int ParentParID { get; set; }
            public int ParentElemID { get; set; }
            public int ChildParID { get; set; }
            public int ChildElemID { get; set; }

            public ParameterLink()
            {
                ParentParID = -1;
                ParentElemID = -1;
                ChildParID = -1;
                ChildElemID = -1;
            }
        }

        private List<FormulaLink> CollectFormulaLinks(spmDB db, int itemGlobalID)
        {
            List<FormulaLink> ret = new List<FormulaLink>();

            return ret;
        }


        private List<ParameterLink> CollectParameterLinks(spmDB db, int itemGlobalID)
        {
            List<ParameterLink> ret = new List<ParameterLink>();

            // PRED gives the parent element. STPAR is read as a count in [0] and a first index in
            // [1].
            int parentElemID = spmDBManager.GetIntValue(db, "PRED", itemGlobalID);
            List<int> stpar = spmDBManager.GetIntArrayValue(db, "STPAR", itemGlobalID);
            if (stpar[0] > 0)
            {
                for (int i = 0; i < stpar[0]; i++)
                {
                    // Example: STPAR = [3, 10] checks WWPAR at 10, 11 and 12. If WWPAR at 11 holds
                    // 42, one link from parameter 42 to slot 11 is made.
                    int parElemID = stpar[1] + i;
                    int parValue = spmDBManager.GetIntValue(db, "WWPAR", parElemID);
                    if (parValue > 0 )
                    {
                        ParameterLink nl = new ParameterLink();
                        nl.ParentParID = parValue;
                        nl.ParentElemID = parentElemID;
                        nl.ChildParID = parElemID;
                        nl.ChildElemID = itemGlobalID;

                        ret.Add(nl);
                    }
                }
            }

            return ret;
        }
        #endregion

        #region Работа с формулами

        private class FormulaItem
        {
            /// <summary>
            /// LeftPar is the trimmed name before '=' and Value is the trimmed expression after it.
            /// </summary>
            public string LeftPar { get; set; }
            public string Value { get; set; }
            public FormulaItem() 
            {
                LeftPar= string.Empty;
                Value= string.Empty;
            }
        }


        public Dictionary<int, List<int>> CalculateSPD(spmDB db, int start_id)
        {
            Dictionary<int, List<int>> failed = new Dictionary<int, List<int>>();
            // An element whose NRAN value is 0 or less has no formulas. It returns an empty result
            // before the SLED loop, so its children are not visited either.
            int spd_id = spmDBManager.GetIntValue(db, "NRAN", start_id);
            if(spd_id <= 0)
            {
                return failed;
            }
            // STFOR and STPRAN are read from spd_id as a count and a first index, and STPAR from
            // the element. The p-th IDEN name in STPRAN names the p-th PAR slot.
            List<int> stfor = spmDBManager.GetIntArrayValue(db, "STFOR", spd_id);
            List<int> stpran = spmDBManager.GetIntArrayValue(db, "STPRAN", spd_id);
            List<int> stpar = spmDBManager.GetIntArrayValue(db, "STPAR", start_id);
            // A count mismatch records the element as failed with an empty formula list and skips
            // its children.
            if(stpar[0] != stpran[0] )
            {
                SayError( "Количество параметров в описаниях по разделам STPAR и STPRAN не сходится");
                failed.Add(start_id, new List<int>());
                return failed;
            }

            //Получаем описания формул
            for ( int s = stfor[1]; s < stfor[0]+ stfor[1]; s++ )
            {
                // Formula indices run from stfor[1] to stfor[1] + stfor[0] - 1.
                string formula = spmDBManager.GetStringValue(db, "FOR", s);

                    if (_debug) { Console.WriteLine("Пытаемся: " + formula); }

                // "a = b*2" splits into "a" and "b*2". "a==b" gives three pieces and is skipped
                // with a log entry but is not added to the failed result.
                string[] formulaSides = formula.Split('=');
                if (formulaSides.Length != 2)
                {
                    _log.Error("Ошибка описания формулы, должен быть один знак равенства");
                    continue;
                }
                FormulaItem fi= new FormulaItem();
                fi.LeftPar = formulaSides[0].Trim();
                fi.Value= formulaSides[1].Trim();

                // -+*/^() и пробел
                string[] paramsInFormula = fi.Value.Split(new char[] { '-', '+', '*', '/', '(', ')', '^', ' ' });

                // Tokens come from splitting on operators, brackets and spaces. Numbers and empty
                // strings appear among them too, but a parameter counts as used only when a token
                // equals its name exactly.
                bool noval = false;
                Dictionary<string,string> parsVals = new Dictionary<string,string>();

                for (int p = 0; p < stpar[0]; p++ )
                {
                    int iPAR = stpar[1]+p;
                    int iPRAN = stpran[1]+p;

                    string paramName = spmDBManager.GetStringValue(db, "IDEN", iPRAN);
                    float fVal =  spmDBManager.GetFloatValue(db, "PAR", iPAR);
                    bool isUndef = spmDBManager.GetBoolValue(db, "PARUNDEF", iPAR);

                    if (_debug) { 
                        SayInfo( String.Format("PARUNDEF={0}; IDEN={1}; PAR={2};",
                               isUndef, paramName, fVal)); }

                    // Each undefined input adds the formula index s under start_id, so a formula
                    // with two undefined inputs appears twice. The formula is not evaluated in
                    // this round.
                    if( (paramsInFormula.Contains(paramName)) && (isUndef))
                    {
                        noval = true;

                        if (failed.ContainsKey(start_id))
                        {
                            failed[start_id].Add(s);
                        }
                        else
                        {
                            failed.Add(start_id, new List<int> { s });
                        }

                    }
                    if ((paramsInFormula.Contains(paramName)) && (!isUndef))
                    {
                        // Dictionary.Add throws if two slots carry the same name and both appear
                        // in the formula. This runs outside the try block, so the exception leaves
                        // CalculateSPD.
                        parsVals.Add(paramName, fVal.ToString());
                    }
                }

                if (!noval)
                {
                    if (_debug) { 
                        for ( int i=0; i < parsVals.Keys.Count; i++ )
                        {
                            SayInfo( String.Format( "pars[{0}]={1};", parsVals.Keys.ToList()[i], parsVals[parsVals.Keys.ToList()[i]])); 
                        }
                    }
                    if (_debug) {
                        SayInfo(fi.Value);
                    }
                    // A fresh evaluator is made for each formula. An evaluation error is reported
                    // and the formula skipped without being added to the failed result.
                    ReversePolishNotation rpn = new ReversePolishNotation(_debug);
                    decimal calc_result;
                    try
                    {
                        calc_result = rpn.GetResult(fi.Value, parsVals);
                    }
                    catch (Exception ex)
                    {
                        SayError(String.Format("Ошибка вычисления формулы \"{0}\": {1}", formula, ex.Message));
                        continue;
                    }

                    if (_debug) { SayInfo(String.Format("calc_result={0};", calc_result)); }

                    // The decimal result is cast to float and written to every slot whose name
                    // equals the left side, clearing its flag. An unknown left name discards the
                    // result.
                    for (int p = 0; p < stpar[0]; p++)
                    {
                        int iPAR = stpar[1] + p;
                        int iPRAN = stpran[1] + p;

                        string paramName = spmDBManager.GetStringValue(db, "IDEN", iPRAN);
                        if (paramName == fi.LeftPar)
                        {
                            spmDBManager.SetFloatValue(db, "PAR",iPAR, (float)calc_result);
                            spmDBManager.SetBoolValue(db, "PARUNDEF", iPAR, false);
                        }
                    }

                }
            }

            //Теперь перебираем вложенные описания формул в том же самом СПД
            int child_id = spmDBManager.GetIntValue(db, "SLED", start_id) ;
            // SLED gives the first child and SPSLED the next sibling, and each child is handled
            // recursively, depth first.
            while (child_id > 0)
            {
                var failed_child = CalculateSPD(db, child_id);
                int[] s_dicts = new int[failed_child.Keys.Count];
                failed_child.Keys.CopyTo(s_dicts, 0);
                for (int i = 0; i < s_dicts.Length; i++)
                {
                    // Child results are merged with Add, so an element id reached twice in the
                    // tree raises an exception.
                    failed.Add(s_dicts[i], failed_child[s_dicts[i]]);
                }

                child_id = spmDBManager.GetIntValue(db, "SPSLED", child_id);
            }

            return failed;
        }
        #endregion
    }
}
