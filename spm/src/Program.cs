/*
 * Runs a console command tool that picks an operation from the first command-line argument and
 * applies it to a project's binary database file. Most commands find that file through
 * GetSPDFilePath, which reads the project settings for the working directory. They load it with
 * spmDBManager.ReadFromBinaryFile and then print it, serve it over HTTP, recalculate it or export
 * it. The trn and imp commands instead build a new database and write it with
 * spmDBManager.WriteToBinaryFile. The working directory is stored once in Main in a static field
 * and then used by every settings lookup. SayInfo and SayError send each message, with a
 * timestamp, both to the log and to the console.
 */
using obdera.spm.db;
using System.Text;
using System.Reflection;
using vsegmCS;
using System.Globalization;

namespace obdera.spm
{
    /// <summary>
    /// Holds only static members; its shared state is the working directory captured at startup and
    /// the diagnostics logger.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Рабочая директория
        /// </summary>
        private static string workingDir = string.Empty;
        /// <summary>
        /// Диагностика
        /// </summary>
        private static obdera.tools.LogMessagesManager _log = new(typeof(Program));

        /// <summary>
        /// Each command keyword in args[0] is matched case-insensitively through ToLower, but
        /// sub-options such as "spb", "step" and the list item names are compared exactly. The
        /// checks are separate if blocks, so an unknown keyword matches none of them and the
        /// program ends without output.
        /// </summary>
        static void Main(string[] args)
        {
            // Registers the code-page encodings so that Encoding.GetEncoding(conf.Encoding) in the
            // trn branch can resolve legacy code pages, which .NET Core does not provide without
            // this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // This is captured before any settings call, and every GetSettings/SetSettings call
            // uses it, so the tool has to be started from the project folder.
            workingDir = Directory.GetCurrentDirectory();

            // With no arguments only the usage text is printed and nothing is loaded.
            if (args.Length == 0)
            {
                Console.Write(GetUsageString());
                return;
            }

            if(args[0].ToLower()=="init")
            {
                // init reads the project settings and at once stores them back for the working
                // directory, so the settings are persisted there afterwards.
                spmProjectConfig? conf = (spmProjectConfig?)tools.SettingsManager.GetSettings("spmProject",false, workingDir, typeof(spmProjectConfig));
                tools.SettingsManager.SetSettings("spmProject", false, workingDir, conf, typeof(spmProjectConfig));
            }

            if (args[0].ToLower() == "wview")
            {
                // GetSPDFilePath returns an empty string both when no root model code is set and
                // when the .spd file is missing, so the empty check below covers both cases.
                string dataFilePath = GetSPDFilePath();

                SayInfo("Загрузка файла: " + dataFilePath);
                if (dataFilePath != string.Empty)
                {
                    FileInfo dataFile = new FileInfo(dataFilePath);
                    if (dataFile.Exists)
                    {
                        spmDB data = spmDBManager.ReadFromBinaryFile(dataFilePath);
                        SayInfo("Загрузка файла завершена");

                        string host = @"http://localhost:48900/";
                        bool csgCalc = true;
                        bool stereo = false;

                        if (args.Length > 1)
                        {
                            for (int i = 1; i < args.Length; i++)
                            {
                                if (args[i].ToLower() == "nocsg")
                                {
                                    csgCalc = false;
                                }
                                if (args[i].ToLower() == "stereo")
                                {
                                    stereo = true;
                                }
                                if (args[i].ToLower().StartsWith("http"))
                                {
                                    host = args[i].Trim();
                                    // The trailing slash is needed because the page address
                                    // printed below is formed by appending "view.html" directly to
                                    // the host.
                                    if (!host.EndsWith(@"/"))
                                    {
                                        host += @"/";
                                    }
                                }
                            }
                        }

                        // start server
                        obdera.spm.back.Server srv = new obdera.spm.back.Server(host, data, csgCalc, stereo, dataFile.DirectoryName);

                        // If Start reports failure, the error names the host that was tried and
                        // Main returns before waiting for input.
                        if (!srv.Start())
                        {
                            SayError("Сервер не запущен: " + host);
                            return;
                        }

                        Console.WriteLine($"Сервер доступен по адресу: {host}view.html");
                        Console.WriteLine("Нажмите ENTER по окончанию.");
                        // Blocks the main thread so the process, and with it the server, stays
                        // alive until the user presses Enter; Main then ends.
                        Console.ReadLine();
                    }
                    else
                    {
                        SayError("Файл не существует");
                    }
                }
                else
                {
                    SayError("Не правильный путь до файла с базой");
                }
            }

            if (args[0].ToLower() == "info")
            {
                // GetDirectoryName can return null, so the ?? turns that into an empty string for
                // printing.
                string exeLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)??string.Empty;
                SayInfo($"Каталог с исполняемыми файлами: {exeLocation}");

                spmProjectConfig? conf = (spmProjectConfig?)tools.SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));
                SayInfo($"Код корневого объекта: {conf.RootModelCode}");

                SayInfo($"Каталог для СПБ: {conf.SPBaseDirectory}");
                // Extra model directories are numbered from 1 with two digits, so the first one is
                // shown as [01].
                for(int i=0; i<conf.AdditionalModelDirectories.Count; i++)
                {
                    SayInfo($"Путь для дополнительных моделей [{i + 1:00}]: {conf.AdditionalModelDirectories[i]}");
                }


                string dataFilePath = GetSPDFilePath();

                SayInfo("Загрузка файла: " + dataFilePath);
                if (dataFilePath != string.Empty)
                {
                    FileInfo dataFile = new FileInfo(dataFilePath);
                    if (dataFile.Exists)
                    {
                        spmDB data = spmDBManager.ReadFromBinaryFile(dataFilePath);
                        SayInfo("Загрузка файла завершена");

                        // The dates use the default ToString, so their format follows the current
                        // culture.
                        SayInfo("Имя базы: " + data.DataBaseName);
                        SayInfo("Дата создания: " + data.DataBaseDateOfCreate.ToString());
                        SayInfo("Дата изменения: " + data.DataBaseDateOfModify.ToString());
                    }
                    else
                    {
                        SayError("Файл не существует");
                    }
                }
                else
                {
                    SayError("Не правильный путь до файла с базой");
                }
            }

            // The expected form is "print NAME [start [end]]". Without a section name, the command
            // only resolves the file path and prints nothing more.
            if (args[0].ToLower() == "print")
            {
                string dataFilePath = GetSPDFilePath();
                if (dataFilePath == string.Empty)
                {
                    SayError("Не правильный путь до файла с базой");
                    return;
                }

                if (args.Length > 1)
                {
                    SayInfo("Загрузка файла: " + dataFilePath);
                    spmDB data = spmDBManager.ReadFromBinaryFile(dataFilePath);
                    SayInfo("Загрузка файла завершена");

                    string rzName = args[1];
                    // The defaults cover the whole section: from 1 to the largest index that
                    // GetRazdelMaxIndex reports for that name.
                    int idxStart = 1;
                    int idxEnd = spmDBManager.GetRazdelMaxIndex(data, rzName);
                    if(args.Length > 2)
                    {
                        // TryParse sets the out value to 0 when the text is not a number. A
                        // non-numeric start therefore becomes 0 and is raised to 1 below. A
                        // non-numeric end becomes 0, so the loops then print only the header.
                        int.TryParse(args[2], out idxStart);
                    }
                    if (args.Length > 3)
                    {
                        int.TryParse(args[3], out idxEnd);
                    }

                    // An end past the real size is reported and then clamped. For example, for a
                    // 5-element section, "print SPEC 4 8" prints the error and then rows 4 and 5.
                    if(idxEnd > spmDBManager.GetRazdelMaxIndex(data, rzName))
                    {
                        SayError($"Фактический размер раздела ({spmDBManager.GetRazdelMaxIndex(data, rzName)}) меньше указанного ({idxEnd})");
                        idxEnd = spmDBManager.GetRazdelMaxIndex(data, rzName);
                    }

                    if (idxStart < 1)
                    {
                        SayError($"Индекс начала не может быть меньше значения 1");
                        idxStart = 1;
                    }

                    // The output is tab-separated with a header row: section, index, value.
                    Console.WriteLine("Раздел\tИндекс\tЗначение");
                    
                    // One name can appear in several typed dictionaries. Each kind that holds it
                    // is printed in turn, in the order int, string, float, double, bool and then
                    // the array kinds, all over the same index range.
                    if (data.IntValues.ContainsKey(rzName))
                    {
                        for(int ind=idxStart; ind <=idxEnd; ind++)
                        {
                            Console.WriteLine($"{rzName}\t{ind}\t{spmDBManager.GetIntValue(data, rzName, ind)}");
                        }
                    }
                    if (data.StringValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            Console.WriteLine($"{rzName}\t{ind}\t{spmDBManager.GetStringValue(data, rzName, ind)}");
                        }
                    }
                    if (data.FloatValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            Console.WriteLine($"{rzName}\t{ind}\t{spmDBManager.GetFloatValue(data, rzName, ind)}");
                        }
                    }
                    if (data.DoubleValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            Console.WriteLine($"{rzName}\t{ind}\t{spmDBManager.GetDoubleValue(data, rzName, ind)}");
                        }
                    }
                    if (data.BoolValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            Console.WriteLine($"{rzName}\t{ind}\t{spmDBManager.GetBoolValue(data, rzName, ind)}");
                        }
                    }
                    if (data.IntArrayValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            // Array kinds print one row per element, with its zero-based position
                            // in brackets after the one-based index. For example, element 2 of
                            // index 4 appears as "SPEC 4 [2]: value".
                            var arr = spmDBManager.GetIntArrayValue(data, rzName, ind);
                            for (int j=0;j<arr.Count; j++)
                            {
                                Console.WriteLine($"{rzName}\t{ind}\t[{j}]:\t{arr[j]}");
                            }
                        }
                    }
                    if (data.StringArrayValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            var arr = spmDBManager.GetStringArrayValue(data, rzName, ind);
                            for (int j = 0; j < arr.Count; j++)
                            {
                                Console.WriteLine($"{rzName}\t{ind}\t[{j}]:\t{arr[j]}");
                            }
                        }
                    }
                    if (data.FloatArrayValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            var arr = spmDBManager.GetFloatArrayValue(data, rzName, ind);
                            for (int j = 0; j < arr.Count; j++)
                            {
                                Console.WriteLine($"{rzName}\t{ind}\t[{j}]:\t{arr[j]}");
                            }
                        }
                    }
                    if (data.DoubleArrayValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            var arr = spmDBManager.GetDoubleArrayValue(data, rzName, ind);
                            for (int j = 0; j < arr.Count; j++)
                            {
                                Console.WriteLine($"{rzName}\t{ind}\t[{j}]:\t{arr[j]}");
                            }
                        }
                    }
                    if (data.BoolArrayValues.ContainsKey(rzName))
                    {
                        for (int ind = idxStart; ind <= idxEnd; ind++)
                        {
                            var arr = spmDBManager.GetBoolArrayValue(data, rzName, ind);
                            for (int j = 0; j < arr.Count; j++)
                            {
                                Console.WriteLine($"{rzName}\t{ind}\t[{j}]:\t{arr[j]}");
                            }
                        }
                    }
                }
            }

            // list needs a second argument; only razdel, razdels, table and tables (in lower case)
            // print anything. Any other word loads the file and then does nothing.
            if(args[0].ToLower() == "list")
            {
                string dataFilePath = GetSPDFilePath();
                if (dataFilePath == string.Empty)
                {
                    SayError("Не правильный путь до файла с базой");
                    return;
                }

                if (args.Length > 1)
                {
                    SayInfo("Загрузка файла: " + dataFilePath);
                    spmDB data = spmDBManager.ReadFromBinaryFile(dataFilePath);
                    SayInfo("Загрузка файла завершена");

                    string itm = args[1];
                    if(itm=="razdel" || itm == "razdels" || itm == "table" || itm == "tables")
                    {
                        // PrintRazdelsList returns the total number of sections over all kinds,
                        // and that total is reported after the table.
                        int counter = PrintRazdelsList(data);
                        SayInfo($"Всего разделов: {counter}");
                    }
                }
            }
            
            // trn translates the model file given as args[1], or RootModelCode + ".spm" when no
            // file is given. A relative name resolves against the current directory.
            if (args[0].ToLower() == "trn")
            {
                spmProjectConfig? conf = (spmProjectConfig?)tools.SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));

                FileInfo? spmFile = null;
                if (args.Length > 1)
                {
                    spmFile = new FileInfo(args[1]);
                    // When the settings have no root model code, the name of the given file
                    // without its extension becomes the code and is saved. Later commands run
                    // without a file argument then locate this model and its database.
                    if (conf.RootModelCode == string.Empty)
                    {
                        conf.RootModelCode = Path.GetFileNameWithoutExtension(spmFile.FullName);
                        tools.SettingsManager.SetSettings("spmProject", false, workingDir, conf, typeof(spmProjectConfig));
                    }
                }
                else if (conf.RootModelCode != string.Empty)
                {
                    spmFile = new FileInfo(conf.RootModelCode + ".spm");
                }

                // A file that is missing is reported, and spmFile is set to null so that
                // translation is skipped.
                if (spmFile != null && !spmFile.Exists)
                {
                    SayError("Файл " + spmFile.FullName + " не найден!");
                    spmFile = null;
                }

                if (spmFile != null)
                {
                    List<DirectoryInfo> additionalDirs = new List<DirectoryInfo>();
                    // Configured extra directories that do not exist are skipped without a
                    // message; only existing ones are passed to the translator.
                    for (int i = 0; i < conf.AdditionalModelDirectories.Count; i++)
                    {
                        DirectoryInfo dir = new DirectoryInfo(conf.AdditionalModelDirectories[i]);
                        if (dir.Exists)
                        {
                            additionalDirs.Add(dir);
                        }
                    }

                    // The source encoding is taken by name from the settings, which relies on the
                    // code-page provider registered at the start of Main.
                    spmDB db = obdera.spm.trn.spmTranslator.TranslateFromFilePath(spmFile.FullName, additionalDirs, Encoding.GetEncoding(conf.Encoding));

                    // The output goes into the model file's folder, then into the SPBaseDirectory
                    // subfolder if one is set, and is named after the translated database. For
                    // example, model folder D, subfolder "base" and database "M" give
                    // D/base/M.spd. GetSPDFilePath finds this file later only when the database
                    // name equals RootModelCode.
                    string saveFileName = spmFile.Directory.FullName + Path.DirectorySeparatorChar + (conf.SPBaseDirectory != string.Empty ? conf.SPBaseDirectory + Path.DirectorySeparatorChar : "") +
                        db.DataBaseName + ".spd";
                    FileInfo fi = new FileInfo(saveFileName);
                    // The target folder is created first so that writing into a new
                    // SPBaseDirectory subfolder does not fail.
                    if (!fi.Directory.Exists)
                    {
                        System.IO.Directory.CreateDirectory(fi.Directory.FullName);
                    }
                    SayInfo("Записываем файл: " + saveFileName);
                    // WriteToBinaryFile returns the number written, which is reported as the file
                    // size.
                    long nb = spmDBManager.WriteToBinaryFile(saveFileName, db);
                    SayInfo("Файл записан! (Размер: " + nb.ToString() + ")");
                }
            }
            
            // par loads the database, runs the parametric calculation on it and writes the same
            // object back over the file it came from.
            if(args[0].ToLower() == "par") // запуск параметрического расчета
            {
                string dataFilePath = GetSPDFilePath();
                if (dataFilePath == string.Empty)
                {
                    SayError("Не правильный путь до файла с базой");
                    return;
                }
                SayInfo("Загрузка файла: " + dataFilePath);
                spmDB data = spmDBManager.ReadFromBinaryFile(dataFilePath);
                SayInfo("Загрузка файла завершена");

                CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                SayInfo($"CurrencyDecimalSeparator={ci.NumberFormat.CurrencyDecimalSeparator}");

                bool debugRun = false;
                // A second argument of "debug", trimmed and in any case, switches the calculator
                // into debug mode; any other value leaves it off.
                if (args.Length > 1 && args[1].Trim().ToLower() == "debug")
                {
                    debugRun = true;
                }

                obdera.spm.par.spmParametrical pr = new(debugRun);

                // Perform returns nothing, and the data object passed here is what gets saved over
                // the source file next.
                pr.Perform(data, 1);

                SayInfo("Записываем файл: " + dataFilePath);
                long nb = spmDBManager.WriteToBinaryFile(dataFilePath, data);
                SayInfo("Файл записан! (Размер: " + nb.ToString() + ")");
            }
            
            // exp and imp both need at least a sub-option, so they are checked only when a second
            // argument exists.
            if (args.Length > 1)
            {
                // "exp spb" writes a file with the same path as the database but the extension
                // .spb.
                if (args[0].ToLower() == "exp" && args[1] == "spb")
                {
                    string dataFilePath = GetSPDFilePath();
                    if (dataFilePath == string.Empty)
                    {
                        SayError("Не правильный путь до файла с базой");
                        return;
                    }
                    SayInfo("Загрузка файла: " + dataFilePath);
                    spmDB data = spmDBManager.ReadFromBinaryFile(dataFilePath);
                    SayInfo("Загрузка файла завершена");

                    TSegmBase baz = null;
                    // The target base is prepared first from the name "spm.bz" and the .spb path.
                    // convertToSegm then fills it from the loaded data, and baz_wykbz is called
                    // before success is reported.
                    VBaz.baz_forbz(out baz, "spm.bz", Path.ChangeExtension(dataFilePath, ".spb"));

                    baz = convert.convertToSegm(data, baz);
                    VBaz.baz_wykbz(baz);
                    SayInfo("Сохранили СПБ: " + Path.ChangeExtension(dataFilePath, ".spb"));
                }
                
                // "imp step FILE" needs the file name as the third argument; without it this
                // branch is skipped.
                if (args[0].ToLower() == "imp" && args[1] == "step" && args.Length > 2)
                {
                    string importFileName = args[2];
                    StepImporter importManager = new StepImporter();
                    // ImportData is static and returns null on failure; in that case the error is
                    // reported and nothing is written.
                    var importedData = StepImporter.ImportData(importFileName);
                    if (importedData == null)
                    {
                        SayError("Ошибка импорта файла " + importFileName);
                        return;
                    }
                    spmDB db = new spmDB();
                    
                    // The new database takes the imported file's name without extension. It is
                    // saved under that name plus .spd, relative to the current directory and not
                    // next to the imported file.
                    db.DataBaseName = Path.GetFileNameWithoutExtension(importFileName);
                    string saveFileName = db.DataBaseName + ".spd";
                    FileInfo fi = new FileInfo(saveFileName);
                    if (!fi.Directory.Exists)
                    {
                        System.IO.Directory.CreateDirectory(fi.Directory.FullName);
                    }
                    SayInfo("Загрузка файла: " + saveFileName);
                    SayInfo("Загрузка файла завершена");
                    SayInfo("Конвертируем...");
                    // ToSpmDb receives the empty database that holds only the name, together with
                    // the imported data. Its return value replaces db, and that is what gets
                    // written.
                    db = importManager.ToSpmDb(db, importedData);
                    SayInfo("Готово");
                    SayInfo("Записываем файл: " + saveFileName);
                    long nb = spmDBManager.WriteToBinaryFile(saveFileName, db);
                    SayInfo("Файл записан! (Размер: " + nb.ToString() + ")");
                }
            }            
        }
        /// <summary>
        /// Вывод перечня разделов в spmDB
        /// </summary>
        /// <param name="db"></param>
        private static int PrintRazdelsList(spmDB db)
        {
            // Counts sections across all ten dictionary kinds, so the return value is the total
            // number of section names printed.
            int counter = 0; 
            Console.WriteLine("##\tИмя\tКол-во элементов");

            string[] rsNames;

            // Целые значения
            rsNames = new string[db.IntValues.Keys.Count];
            // The keys are copied into an array so that each can be addressed by position and
            // numbered in the output.
            db.IntValues.Keys.CopyTo(rsNames, 0);
            // A kind with no sections is skipped completely, header included. Numbering starts
            // again at 01 for each kind, so 2 int and 3 string sections print 01, 02 and then 01
            // to 03, and the method returns 5.
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные целочисленных разделов:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    // The third column is the Count of the collection stored under that section
                    // name.
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.IntValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Строковые значения
            rsNames = new string[db.StringValues.Keys.Count];
            db.StringValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные строковых разделов:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.StringValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Вещественные значения
            rsNames = new string[db.FloatValues.Keys.Count];
            db.FloatValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.FloatValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Вещественные значения повышенной точности
            rsNames = new string[db.DoubleValues.Keys.Count];
            db.DoubleValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов повышенной точности:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.DoubleValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Булевы значения
            rsNames = new string[db.BoolValues.Keys.Count];
            db.BoolValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные булевых разделов:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.BoolValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Целые значения + массив //
            rsNames = new string[db.IntArrayValues.Keys.Count];
            db.IntArrayValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные целочисленных разделов с массивами:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.IntArrayValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Строковые значения + массив //
            rsNames = new string[db.StringArrayValues.Keys.Count];
            db.StringArrayValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные строковых разделов с массивами:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.StringArrayValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Вещественные значения + массив //
            rsNames = new string[db.FloatArrayValues.Keys.Count];
            db.FloatArrayValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов с массивами:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.FloatArrayValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Вещественные значения повышенной точности + массив //
            rsNames = new string[db.DoubleArrayValues.Keys.Count];
            db.DoubleArrayValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные вещественных разделов с массивами повышенной точности:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.DoubleArrayValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }

            // Булевы значения + массив //
            rsNames = new string[db.BoolArrayValues.Keys.Count];
            db.BoolArrayValues.Keys.CopyTo(rsNames, 0);
            if (rsNames.Length > 0)
            {
                Console.WriteLine("Данные булевых разделов с массивами:");
                for (int i = 0; i < rsNames.Length; i++)
                {
                    Console.WriteLine($"{(i + 1):00}\t{rsNames[i]}\t{db.BoolArrayValues[rsNames[i]].Count}");
                }
                counter += rsNames.Length;
            }
            return counter;
        }

        /// <summary>
        /// The message gets a 24-hour timestamp with milliseconds; for example, 9:05:03.007 gives
        /// "[--TOOLS--&gt;09:05:03.007]". The same line goes to the log at Info level and to the
        /// console.
        /// </summary>
        private static void SayInfo(string msg)
        {
            DateTime time = DateTime.Now;
            string kStr = $"[--TOOLS-->{time.Hour:00}:{time.Minute:00}:{time.Second:00}.{time.Millisecond:000}] {"    Информация"}: {msg}";
            _log.Info(kStr);
            Console.WriteLine(kStr);
        }

        /// <summary>
        /// Same format as SayInfo but with the error label, which is padded with leading spaces so
        /// both labels line up. The line goes to the log at Error level and to the console.
        /// </summary>
        private static void SayError(string msg)
        {
            DateTime time = DateTime.Now;
            string kStr = $"[--TOOLS-->{time.Hour:00}:{time.Minute:00}:{time.Second:00}.{time.Millisecond:000}] {"        Ошибка"}: {msg}";
            _log.Error(kStr);
            Console.WriteLine(kStr);
        }

        /// <summary>
        /// Получение корректного значения пути до базы
        /// </summary>
        /// <returns></returns>
        private static string GetSPDFilePath()
        {
            // An empty string is the failure value, and callers test for it; the two failure
            // messages here go straight to the console, not through SayError.
            string dataFilePath = string.Empty;
            spmProjectConfig? conf = (spmProjectConfig?)tools.SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));

            FileInfo? projectFile = null;
            if (conf.RootModelCode != string.Empty)
            {
                // Only the root model code from the settings is used here. The .spm file itself is
                // never checked, so a relative FileInfo just anchors the path to the current
                // directory.
                projectFile = new FileInfo(conf.RootModelCode + ".spm");
            }

            if (projectFile == null)
            {
                Console.WriteLine("Нет файла");
                return dataFilePath;
            }
            // The path is formed as folder, then the optional SPBaseDirectory, then RootModelCode
            // + ".spd". For example, code "M" and subfolder "base" give <current dir>/base/M.spd.
            dataFilePath = projectFile.Directory.FullName + Path.DirectorySeparatorChar + (conf.SPBaseDirectory != string.Empty ? conf.SPBaseDirectory + Path.DirectorySeparatorChar : "") +
                conf.RootModelCode + ".spd";

            projectFile = new FileInfo(dataFilePath);
            // Only an existing database file counts as a valid result; otherwise the empty string
            // is returned.
            if (!projectFile.Exists)
            {
                Console.WriteLine("Файл не найден!");
                dataFilePath = string.Empty;
                return dataFilePath;
            }
            return dataFilePath;
        }

        /// <summary>
        /// Main prints this with Console.Write, so the closing empty line ends the output. Every
        /// line ends with the platform's Environment.NewLine.
        /// </summary>
        private static string GetUsageString()
        {
            return string.Empty
                + "Подсистема команд СП-Моделера" + Environment.NewLine
                + "(c) Северсофт, 2017-2023" + Environment.NewLine
                + Environment.NewLine
                + "Использование: spm [команда] [дополнительные опции команды]" + Environment.NewLine
                + Environment.NewLine
                + "Команды:" + Environment.NewLine
                + " init  - Инициализация файла настроек в текущей рабочей директории" + Environment.NewLine
                + " trn   - Запуск транслятора" + Environment.NewLine
                + " str   - Процедура расчета структуры модели (в разработке)" + Environment.NewLine
                + " par   - Выполнение параметрического расчета" + Environment.NewLine
                + " geo   - Расчет геометрических элементов (в разработке)" + Environment.NewLine
                + " list  - Вывод перечней в зависимости от дополнительной опции команды:" + Environment.NewLine
                + "         razdel - Перечень разделов с данными" + Environment.NewLine
                + " print - Вывод содержания раздела где дополнительной опцией является имя раздела" + Environment.NewLine
                + "         Например: spm print SPEC     - Значения всех элементов в разделе" + Environment.NewLine
                + "                   spm print SPEC 4 8 - Значения только с 4-го по 8-ой элемент" + Environment.NewLine
                + " info  - Информация по текущему окружению" + Environment.NewLine
                + " wview - Запуск web инструментов для отображения данных" + Environment.NewLine
                + " exp   - Экспорт данных в другие форматы данных" + Environment.NewLine
                + Environment.NewLine
                ;
        }

        private static bool hasLic()
        {
            return true;
        }

        private static void DoTRN()
        {
            spmProjectConfig? conf = (spmProjectConfig?)tools.SettingsManager.GetSettings("spmProject", false, workingDir, typeof(spmProjectConfig));

            string dataFilePath = string.Empty;
        }

    }
}
