/*
 * Holds the input for the chargeback pop-up: the job's print settings, plus the accounts, display
 * aliases and flags used to pick a billing account. The constructor fixes the kind to ChargeBack.
 * The nested info, alias and account objects all start non-null, so they can be read before
 * anything fills them.
 */
using CalleNix.Domain.Models.HostModels;

namespace CalleNix.Domain.Models;

#nullable disable

public class ChargebackPopUpInput : PopUpInputBase
{
    public bool                 Duplex {get;set;}
    public bool                 AllowJobTitleChange {get;set;}
    public string               PaperName {get;set;} = string.Empty;
    public int                  MonoPages {get;set;}
    public int                  ColorPages {get;set;}
    public int                  Quality {get;set;} = 300;
    public PopUpChargebackInfo  Chargeback {get;set;} = new();

    public ChargebackPopUpInput() : base(InterfaceType.ChargeBack) {}
}

public class PopUpChargebackInfo
{
    public bool                 PrivateAccountsEnabled {get;set;}
    public bool                 AllowEmptyAccount {get;set;}
    public PopUpChargebackAliases Aliases {get;set;} = new();
    public List<HostChargebackAccount> Accounts {get;set;} = new();
}

public class PopUpChargebackAliases
{
    /// <summary>
    /// Display labels for the account, corporate and finality fields; each defaults to empty.
    /// </summary>
    public string   Account {get;set;} = string.Empty;
    public string   Corporate {get;set;} = string.Empty;
    public string   Finality {get;set;} = string.Empty;
}
