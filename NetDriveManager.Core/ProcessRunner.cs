using System.Diagnostics;

namespace NetDriveManager.Core;

public sealed record ProcessResult(int ExitCode, string StdOut, string StdErr)
{
    public bool Ok => ExitCode == 0;
}

/// <summary>Lance un programme du système. Les arguments passent en liste, jamais en ligne de
/// commande à découper : un mot de passe avec des caractères spéciaux arrive intact.</summary>
public static class ProcessRunner
{
    public static async Task<ProcessResult> RunAsync(string file, string[] args, string? stdin = null)
    {
        var psi = new ProcessStartInfo(file)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi) ?? throw new InvalidOperationException($"Impossible de lancer {file}.");
        var stdout = p.StandardOutput.ReadToEndAsync();
        var stderr = p.StandardError.ReadToEndAsync();
        if (stdin is not null) await p.StandardInput.WriteAsync(stdin);
        p.StandardInput.Close();
        await p.WaitForExitAsync();
        return new ProcessResult(p.ExitCode, await stdout, await stderr);
    }
}
