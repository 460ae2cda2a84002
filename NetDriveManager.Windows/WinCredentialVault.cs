using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using NetDriveManager.Core.Abstractions;
using NetDriveManager.Core.Models;

namespace NetDriveManager.Windows;

/// <summary>Gestionnaire d'identification Windows : une identification générique
/// « NetDriveManager:&lt;id&gt; » par compte, le secret en UTF-16.</summary>
[SupportedOSPlatform("windows")]
public sealed class WinCredentialVault : ICredentialVault
{
    /// <summary>
    /// The same generic type is used for write, read and delete, so a credential of another type
    /// with the same target is never seen.
    /// </summary>
    private const uint CredTypeGeneric = 1;
    /// <summary>
    /// Local-machine persistence keeps the credential across logon sessions on this computer.
    /// </summary>
    private const uint CredPersistLocalMachine = 2;
    /// <summary>
    /// Error code the read and delete paths handle as a missing credential.
    /// </summary>
    private const int ErrorNotFound = 1168;

    /// <summary>
    /// Field order and types mirror the native CREDENTIALW layout; sequential Unicode marshalling
    /// passes the strings as UTF-16 pointers, so reordering fields breaks the calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NativeCredential
    {
        public uint Flags;
        public uint Type;
        public string TargetName;
        public string? Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public uint CredentialBlobSize;
        public IntPtr CredentialBlob;
        public uint Persist;
        public uint AttributeCount;
        public IntPtr Attributes;
        public string? TargetAlias;
        public string? UserName;
    }

    [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredWrite(ref NativeCredential credential, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredRead(string target, uint type, uint flags, out IntPtr credential);

    [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredDelete(string target, uint type, uint flags);

    [DllImport("advapi32.dll")]
    private static extern void CredFree(IntPtr buffer);

    /// <summary>
    /// The account id "acct1" gives the target "NetDriveManager:acct1".
    /// </summary>
    private static string Target(string id) => "NetDriveManager:" + id;

    public Task StoreAsync(Credential credential, string secret)
    {
        // UTF-16 gives two bytes per char here, so "abc" becomes 6 bytes.
        var blob = Encoding.Unicode.GetBytes(secret);
        // At least one byte is allocated so an empty secret still gets a valid buffer; its
        // declared size stays 0.
        var buffer = Marshal.AllocHGlobal(Math.Max(blob.Length, 1));
        try
        {
            Marshal.Copy(blob, 0, buffer, blob.Length);
            var native = new NativeCredential
            {
                Type = CredTypeGeneric,
                TargetName = Target(credential.Id),
                CredentialBlobSize = (uint)blob.Length,
                CredentialBlob = buffer,
                Persist = CredPersistLocalMachine,
                UserName = string.IsNullOrWhiteSpace(credential.Domain) ? credential.Username : $@"{credential.Domain}\{credential.Username}",
            };
            // CredWrite replaces an existing credential with the same target and type.
            if (!CredWrite(ref native, 0))
                throw new Win32Exception(Marshal.GetLastWin32Error(), $"Enregistrement du mot de passe du compte « {credential.Id} » impossible.");
        }
        finally
        {
            // The unmanaged copy of the secret is zeroed before it is freed, on success and on
            // failure alike.
            Marshal.Copy(new byte[blob.Length], 0, buffer, blob.Length);
            Marshal.FreeHGlobal(buffer);
        }
        return Task.CompletedTask;
    }

    public Task<string?> RetrieveAsync(string id)
    {
        if (!CredRead(Target(id), CredTypeGeneric, 0, out var pointer))
        {
            var error = Marshal.GetLastWin32Error();
            if (error == ErrorNotFound) return Task.FromResult<string?>(null);
            throw new Win32Exception(error, $"Lecture du mot de passe du compte « {id} » impossible.");
        }
        try
        {
            // Copies the structure out of the API's buffer; the blob is copied at the next step,
            // before CredFree releases it.
            var native = Marshal.PtrToStructure<NativeCredential>(pointer);
            var blob = new byte[native.CredentialBlobSize];
            // An empty blob skips the copy and decodes to an empty string.
            if (blob.Length > 0) Marshal.Copy(native.CredentialBlob, blob, 0, blob.Length);
            return Task.FromResult<string?>(Encoding.Unicode.GetString(blob));
        }
        finally
        {
            // Releases the buffer that CredRead allocated, also when decoding throws.
            CredFree(pointer);
        }
    }

    public Task DeleteAsync(string id)
    {
        if (!CredDelete(Target(id), CredTypeGeneric, 0))
        {
            var error = Marshal.GetLastWin32Error();
            if (error != ErrorNotFound)
                throw new Win32Exception(error, $"Suppression du mot de passe du compte « {id} » impossible.");
        }
        return Task.CompletedTask;
    }
}
