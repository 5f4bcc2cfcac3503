/*
 * Runs the built spm.dll through the dotnet host, inside a fresh temporary working directory that
 * Dispose deletes recursively. Path and Write address files in that directory. Start returns the
 * live process for interactive commands such as wview. Run returns the combined output of a
 * command that runs to the end.
 */
using System.Diagnostics;

namespace spm.Tests;

/// <summary>
/// Запуск собранной программы spm во временном рабочем каталоге
/// </summary>
public sealed class SpmRunner : IDisposable
{
    /// <summary>
    /// spm.dll and the sys directory are looked up beside the test assembly.
    /// </summary>
    public static readonly string ProgramDir = AppContext.BaseDirectory;
    public string WorkDir { get; } = Directory.CreateTempSubdirectory("spm-test-").FullName;

    public string Path(string name) => System.IO.Path.Combine(WorkDir, name);

    public void Write(string name, string text) => File.WriteAllText(Path(name), text);

    public Process Start(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = WorkDir, RedirectStandardOutput = true, RedirectStandardInput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(System.IO.Path.Combine(ProgramDir, "spm.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        return Process.Start(psi);
    }

    /// <summary>Вывод команды (stdout и stderr)</summary>
    public string Run(params string[] args)
    {
        using var p = Start(args);
        // Closing stdin gives end-of-input to any command that reads it, rather than leaving it
        // waiting.
        p.StandardInput.Close();
        // stderr is drained concurrently while stdout is read. Otherwise a full stderr pipe could
        // block the child while this side waits on stdout.
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // stderr is appended after stdout, not interleaved with it.
        return output + err.Result;
    }

    public void Dispose() => Directory.Delete(WorkDir, true);
}
