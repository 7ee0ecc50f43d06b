/*
 * Holds the settings for registering or unregistering file associations and converts them to and
 * from one comma-separated argument string. ToCommandArgs writes the fields in a fixed order with
 * the extensions last, and FromCommandArgs reads an already split array by position in that same
 * order. The two methods round-trip only when no field contains a comma, because a comma inside a
 * value would shift every later position.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.Wpf.Infrastructure
{
  public class FileRegisterationInfo
  {
    private bool isUnregister;
    private bool registerInHKCU;
    private string progId;
    private string appUserModelId;
    private string progIdDefaultValue;
    private string defaultIconDefaultValue;
    private string commandDefaultValue;
    private string shellNewFileName;
    private List<string> fileExtensions;

    public FileRegisterationInfo()
    {
    }

    public bool IsUnregister
    {
      get => this.isUnregister;
      set => this.isUnregister = value;
    }

    public bool RegisterInHKCU
    {
      get => this.registerInHKCU;
      set => this.registerInHKCU = value;
    }

    public string ProgId
    {
      get => this.progId;
      set => this.progId = value;
    }

    public string AppUserModelId
    {
      get => this.appUserModelId;
      set => this.appUserModelId = value;
    }

    public string ProgIdDefaultValue
    {
      get => this.progIdDefaultValue;
      set => this.progIdDefaultValue = value;
    }

    public string DefaultIconDefaultValue
    {
      get => this.defaultIconDefaultValue;
      set => this.defaultIconDefaultValue = value;
    }

    public string CommandDefaultValue
    {
      get => this.commandDefaultValue;
      set => this.commandDefaultValue = value;
    }

    public string ShellNewFileName
    {
      get => this.shellNewFileName;
      set => this.shellNewFileName = value;
    }

    public List<string> FileExtensions
    {
      get => this.fileExtensions;
      set => this.fileExtensions = value;
    }

    /// <summary>
    /// Booleans are written as "True" or "False", which bool.Parse accepts again, and null strings
    /// become empty text. For example, false, true, ProgId "P", four empty strings and extensions
    /// ".a" and ".b" give "False,True,P,,,,,,.a,.b". FileExtensions must not be null, since
    /// string.Join throws on a null sequence.
    /// </summary>
    public string ToCommandArgs()
    {
      return $"{IsUnregister}," +
             $"{RegisterInHKCU}," +
             $"{this.ProgId}," +
             $"{this.AppUserModelId}," +
             $"{this.ProgIdDefaultValue}," +
             $"{this.DefaultIconDefaultValue}," +
             $"{this.CommandDefaultValue}," +
             $"{this.ShellNewFileName}," +
             $"{string.Join(",", this.FileExtensions)}";
    }

    /// <summary>
    /// The caller splits the string on commas first. At least eight elements are needed or indexing
    /// throws, and everything from index 8 onward becomes the extension list, which is empty when
    /// exactly eight are given. Values that were null before serializing come back as empty
    /// strings.
    /// </summary>
    public static FileRegisterationInfo FromCommandArgs(string[] args)
    {
      return new FileRegisterationInfo
      {
        IsUnregister = bool.Parse(args[0]),
        RegisterInHKCU = bool.Parse(args[1]),
        ProgId = args[2],
        AppUserModelId = args[3],
        ProgIdDefaultValue = args[4],
        DefaultIconDefaultValue = args[5],
        CommandDefaultValue = args[6],
        ShellNewFileName = args[7],
        FileExtensions = args.Skip(8).ToList()
      };
    }
  }
}
