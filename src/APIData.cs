/*
 * Serializable data shapes for talking to a backend API: most request classes pair an id or
 * payload with an AWSToken, response classes wrap lists of records, and the DDB-prefixed types
 * describe players, units, items, chests and their nested parts. Responses nest these records; for
 * example, PlayerResponse holds a DDBPlayer plus DDBUnit and DDBItem lists, and a DDBChest holds a
 * DDBZentabexChest whose DDBChestContent holds a DDBCurrency and a DDBItemSet list. Most
 * constructors only copy their arguments into fields. DDBUnit can also be built from in-game
 * UnitModel, UnitMeta and HumanUnitStyle objects, and APIRequest reads its identity and token from
 * SyncManager when it is created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
/// <summary>
/// Generic reply envelope in which code, message and record are all plain strings, so a record
/// arrives as text rather than as a typed object.
/// </summary>
[Serializable]
public class APIResponse{
 public string code;
 public string message;
 public string record;

 /// <summary>
 /// Always starts with the code line, even when code is null, and adds the message and record lines
 /// only when they are non-null; for example, code "200", message null and record "x" give "code:
 /// 200\nrecord: x".
 /// </summary>
 public override string ToString(){
  string r = string.Empty;
  r += "code: "+code;
  if(message != null) r += "\nmessage: " + message;
  if(record != null) r += "\nrecord: " + record;

  return r;
 }
}

/// <summary>
/// Unlike DDBPlayer, which keeps its creation and login times as strings, this type holds them as
/// DateTime values.
/// </summary>
[Serializable]
public class DDBIdentity{
  public string IdentityId;
  public string PlayerId;
  public DateTime CreationDateTime;
  public DateTime LoginDateTime;
}

/// <summary>
/// Full player record with only one constructor, so every listed argument has to be supplied to
/// create one.
/// </summary>
[Serializable]
public class DDBPlayer{
  public string IdentityId;
  public string PlayerId;
  public string FacebookId;
  public string GoogleId;
  public int Exp;
  public int Level;
  public int Coin;
  public int PurpleGem;
  public int OrangeGem;
  public string Name;
  public string Locale;
  public string LastPlayCampaign;
  public string ArenaGrade;
  public string ArenaPoint;
  public List<DDBStageClearRecord> StageClearRecord;
  public List<DDBChestProgress> ChestProgress;
  public List<DDBCampaignProgress> CampaignProgress;
  public List<DDBFormation> Formation;
  public int FormationRating;
  public List<DDBBuff> Buff;
  public Dictionary<string,int> BuyCounter;
  public string CreationDateTime;
  public string LoginDateTime;

  /// <summary>
  /// Copies each argument into the field of the same name. StageClearRecord, ArenaGrade,
  /// ArenaPoint, FormationRating and BuyCounter are not parameters, so they keep their defaults
  /// (null or 0) until set afterwards. List arguments are stored by reference, so later edits to
  /// the caller's lists also show up in this record.
  /// </summary>
  public DDBPlayer(string identityId, string playerId, string FacebookId, string GoogleId, int Exp, int Level, int Coin, int PurpleGem, int OrangeGem, string Name, string Locale, string LastPlayCampaign, List<DDBChestProgress> ChestProgress, List<DDBCampaignProgress> CampaignProgress, List<DDBFormation> Formation, List<DDBBuff> Buff, string CreationDateTime, string LoginDateTime){
   this.IdentityId = identityId;
   this.PlayerId = playerId;
   this.FacebookId = FacebookId;
   this.GoogleId = GoogleId;
   this.Exp = Exp;
   this.Level = Level;
   this.Coin = Coin;
   this.PurpleGem = PurpleGem;
   this.OrangeGem = OrangeGem;
   this.Name = Name;
   this.Locale = Locale;
   this.LastPlayCampaign = LastPlayCampaign;
   this.ChestProgress = ChestProgress;
   this.CampaignProgress = CampaignProgress;
   this.Formation = Formation;
   this.Buff = Buff;
   this.CreationDateTime = CreationDateTime;
   this.LoginDateTime = LoginDateTime;


  }

}

[Serializable]
public class DDBChestProgress{
  public string ChestType;
  public int Point;
  public int Count;

  /// <summary>
  /// Leaves ChestType null and Point and Count at 0.
  /// </summary>
  public DDBChestProgress(){
  }

  public DDBChestProgress(string ChestType, int Point, int Count){
   this.ChestType = ChestType;
   this.Point = Point;
   this.Count = Count;
  }
}

[Serializable]
public class DDBCampaignProgress{
  public string CampaignId;
  public int LastPlayStageId;
  public int MaxPlayStageId;

  /// <summary>
  /// Leaves CampaignId null and both stage ids at 0.
  /// </summary>
  public DDBCampaignProgress(){
  }

  public DDBCampaignProgress(string CampaignId, int LastPlayStageId, int MaxPlayStageId){
   this.CampaignId = CampaignId;
   this.LastPlayStageId = LastPlayStageId;
   this.MaxPlayStageId = MaxPlayStageId;
  }

}

/// <summary>
/// Has no constructor, so CampaignId and the ClearedStage array start as null.
/// </summary>
[Serializable]
public class DDBStageClearRecord{
 public string CampaignId;
 public int[] ClearedStage;
}

/// <summary>
/// Plain slot record; with no constructor, SlotIndex starts at 0, UnitId at null and IsLocked at
/// false.
/// </summary>
[Serializable]
public class DDBFormation{
  public int SlotIndex;
  public string UnitId;
  public bool IsLocked;

 
}

[Serializable]
public class DDBBuff{
 public string BuffId;
 public string ExpireDateTime;

}



[Serializable]
public class DDBUnit{
 public string UnitId;
 public string PlayerId;
 public string UnitType;
 public string UnitGrade;
 public string Name;
 public int BaseAttack;
 public int BaseEfficiency;
 public int BaseDefense;
 public int BaseLife;
 public int BaseMagicAttack;
 public int BaseMagicResist;
 public DDBUnitMeta UnitMeta;
 public DDBUnitStyle UnitStyle;
 public string CreationDateTime;
 public string Icon;


 /// <summary>
 /// Leaves every field at its default, including null UnitMeta and UnitStyle.
 /// </summary>
 public DDBUnit(){
 }


 /// <summary>
 /// Copies each argument into its field; Icon has no parameter and stays null.
 /// </summary>
 public DDBUnit(string UnitId, string PlayerId, string UnitType, string UnitGrade, string Name, int BaseAttack, int BaseEfficiency, int BaseDefense, int BaseLife, int BaseMagicAttack, int BaseMagicResist, DDBUnitMeta UnitMeta, DDBUnitStyle UnitStyle, string CreationDateTime){
  this.UnitId = UnitId;
  this.PlayerId = PlayerId;
  this.UnitType = UnitType;
  this.UnitGrade = UnitGrade;
  this.Name = Name;
  this.BaseAttack = BaseAttack;
  this.BaseEfficiency = BaseEfficiency;
  this.BaseDefense = BaseDefense;
  this.BaseLife = BaseLife;
  this.BaseMagicAttack = BaseMagicAttack;
  this.BaseMagicResist = BaseMagicResist;
  this.UnitMeta = UnitMeta;
  this.UnitStyle = UnitStyle;
  this.CreationDateTime = CreationDateTime;
 }


 /// <summary>
 /// Builds a record from in-game objects. UnitType and UnitGrade take the ToString text of
 /// unitData's values, and new DDBUnitMeta and DDBUnitStyle objects are made from the fields of
 /// unitMeta and unitStyle rather than keeping references to them. CreationDateTime and Icon are
 /// left null. A null unitData, unitMeta or unitStyle throws NullReferenceException.
 /// </summary>
 public DDBUnit(string PlayerId, UnitModel unitData, UnitMeta unitMeta, HumanUnitStyle unitStyle){
  this.UnitId = unitData.unitId;
  this.PlayerId = PlayerId;
  this.UnitType = unitData.unitType.ToString();
  this.UnitGrade = unitData.unitGrade.ToString();
  this.Name = unitData.name;
  this.BaseAttack = unitData.baseAttack;
  this.BaseEfficiency = unitData.baseEfficiency;
  this.BaseDefense = unitData.baseDefense;
  this.BaseLife = unitData.baseLife;
  this.BaseMagicAttack = unitData.baseMagicAttack;
  this.BaseMagicResist = unitData.baseMagicResist;
  this.UnitMeta = new DDBUnitMeta(unitMeta.level,unitMeta.exp, unitMeta.rebirth);
  this.UnitStyle = new DDBUnitStyle(unitStyle.hairColor, unitStyle.skinColor, unitStyle.clothColor, unitStyle.hairStyle, unitStyle.mustacheStyle, unitStyle.clothStyle);
 }

}

[Serializable]
public class DDBUnitMeta{
 public int Level;
 public int Exp;
 public int Rebirth;

 /// <summary>
 /// Only constructor, so all three values must be given.
 /// </summary>
 public DDBUnitMeta(int Level, int Exp, int Rebirth){
  this.Level = Level;
  this.Exp = Exp;
  this.Rebirth = Rebirth;
 }
}

[Serializable]
public class DDBUnitStyle{
 public string HairColor;
 public string SkinColor;
 public string ClothColor;
 public int HairStyle;
 public int MustacheStyle;
 public int ClothStyle;

 /// <summary>
 /// Colors are held as strings and style choices as ints, exactly as passed.
 /// </summary>
 public DDBUnitStyle(string HairColor, string SkinColor, string ClothColor, int HairStyle, int MustacheStyle, int ClothStyle){
  this.HairColor = HairColor;
  this.SkinColor = SkinColor;
  this.ClothColor = ClothColor;
  this.HairStyle = HairStyle;
  this.MustacheStyle = MustacheStyle;
  this.ClothStyle = ClothStyle;
 }
}


[Serializable]
public class DDBItem{
 public string PlayerId;
 public string HaveId;
 public string UnitId;
 public string ItemId;
 public string ItemType;
 public int Level;
 public int Quantity;
 public int Difference;
 public int SlotIndex;
 public List<DDBItemOptionSet> Option;
 public string CreationDateTime;
 

  /// <summary>
  /// Only constructor; Option stays null until a list is assigned.
  /// </summary>
  public DDBItem(){
  }
}

[Serializable]
public class DDBItemOptionSet{
 public string OptionId;
 public int OptionLevel;


  /// <summary>
  /// The level argument fills OptionLevel.
  /// </summary>
  public DDBItemOptionSet(string optionId, int level){
    OptionId = optionId;
    OptionLevel = level;
  }
}

[Serializable]
public class DDBZentabexItem{
 public string ItemId;
 public string Name;
 public string Description;
 public string Icon;
 public string ItemQuality;
 public bool IsStackable;
 public bool IsCraftable;
 public string ItemType;
 public string MainType;
 public string SubType;
 public int RequireLevel;
 public int MainProp;
 public float SubProp;
 public string RangeId;
 public List<DDBItemOptionSet> Option;
 public List<DDBMaterial> Material;
 public string CurrencyType;
 public int CurrencyValue;

 /// <summary>
 /// Leaves all fields at their defaults, including null Option and Material lists.
 /// </summary>
 public DDBZentabexItem(){
 }

 public DDBZentabexItem(string ItemId, string Name, string Description, string Icon, string ItemQuality, bool IsStackable, bool IsCraftable, string ItemType, string MainType, string SubType, int RequireLevel, int MainProp, float SubProp, string RangeId, List<DDBItemOptionSet> Option, List<DDBMaterial> Material, string CurrencyType, int CurrencyValue){
  this.ItemId = ItemId;
  this.Name = Name;
  this.Description = Description;
  this.Icon = Icon;
  this.ItemQuality = ItemQuality;
  this.IsStackable = IsStackable;
  this.IsCraftable = IsCraftable;
  this.ItemType = ItemType;
  this.MainType = MainType;
  this.SubType = SubType;
  this.RequireLevel = RequireLevel;
  this.MainProp = MainProp;
  this.SubProp = SubProp;
  this.RangeId = RangeId;
  this.Option = Option;
  this.Material = Material;
  this.CurrencyType = CurrencyType;
  this.CurrencyValue = CurrencyValue;
 }
}

[Serializable]
public class DDBMaterial{
 public string HaveId;
 public string MaterialId;
 public int Quantity;

  public DDBMaterial(){
  }

 /// <summary>
 /// Leaves HaveId null; use the three-argument form when that id is known.
 /// </summary>
 public DDBMaterial(string MaterialId, int Quantity){
  this.MaterialId = MaterialId;
  this.Quantity = Quantity;
 }
  public DDBMaterial(string HaveId, string MaterialId, int Quantity){
   this.HaveId = HaveId;
   this.MaterialId = MaterialId;
   this.Quantity = Quantity;
  }
}

[Serializable]
public class DDBLogSet{
 public string LogType;
 public int Value;
 public string Target;

  public DDBLogSet(){
  }

 public DDBLogSet(string LogType, int Value, string Target){
  this.LogType = LogType;
  this.Value = Value;
  this.Target = Target;
 }
}

/// <summary>
/// Carries a message string together with the token.
/// </summary>
[Serializable]
public  class AuthTestRequest   {
 public string Message;
 public string AWSToken;

 public AuthTestRequest(string Message, string AWSToken){
  this.Message = Message;
  this.AWSToken = AWSToken;
 }


}

[Serializable]
public class IdentityRequest{
 public string IdentityId;
 public string ApplicationVersion;
 public string AWSKey;
 public string AWSSecret;
 public string AWSToken;

 /// <summary>
 /// Parameter order differs from field order: ApplicationVersion comes last, after the three AWS
 /// values, so positional callers must pass it fifth.
 /// </summary>
 public IdentityRequest(string IdentityId, string AWSKey, string AWSSecret, string AWSToken, string ApplicationVersion){
   this.IdentityId = IdentityId;
   this.AWSKey = AWSKey;
   this.AWSSecret = AWSSecret;
   this.AWSToken = AWSToken;
   this.ApplicationVersion = ApplicationVersion;
 }
}

/// <summary>
/// Just a PlayerId and an AWSToken; ItemListRequest, PlayerRequest, FormationRequest and
/// ChestListRequest below have the same two fields.
/// </summary>
[Serializable]
public class UnitListRequest{
 public string PlayerId;
  public string AWSToken;

  public UnitListRequest(string PlayerId, string AWSToken){
   this.PlayerId = PlayerId;
   this.AWSToken = AWSToken;
  }
}

[Serializable]
public class ItemListRequest{
 public string PlayerId;
 public string AWSToken;
 public ItemListRequest(string PlayerId, string AWSToken){
  this.PlayerId = PlayerId;
  this.AWSToken = AWSToken;
 }
}

[Serializable]
public class PlayerRequest{
  public string PlayerId;
  public string AWSToken;

  public PlayerRequest(string PlayerId, string AWSToken){
      this.AWSToken = AWSToken;
    this.PlayerId = PlayerId;
  }
}

/// <summary>
/// Player record returned together with that player's unit and item lists.
/// </summary>
[Serializable]
public class PlayerResponse{
  public DDBPlayer Player;
  public List<DDBUnit> UnitList;
  public List<DDBItem> ItemList;
}

[Serializable]
public class FormationRequest{
 public string PlayerId;
 public string AWSToken;

  public FormationRequest(string PlayerId, string AWSToken){
   this.AWSToken = AWSToken;
   this.PlayerId = PlayerId;
  }
}


/// <summary>
/// All six fields are strings, including TransactionDateTime and Result.
/// </summary>
[Serializable]
public class DDBTransaction{
  public string PlayerId;
  public string HistoryId;
  public string API;
  public string TransactionDateTime;
  public string Refer;
  public string Result;
}


[Serializable]
public class ChestListRequest{
 public string PlayerId;
 public string AWSToken;

 public ChestListRequest(string PlayerId, string AWSToken){
  this.PlayerId = PlayerId;
  this.AWSToken = AWSToken;
 }

}

/// <summary>
/// Keeps two separate lists, RewardChest and GiftChest, both of DDBChest.
/// </summary>
[Serializable]
public class ChestListResponse
{
 public List<DDBChest> RewardChest;
 public List<DDBChest> GiftChest;
}

/// <summary>
/// Owned chest instance; Payload nests the chest definition with its content, title and
/// description.
/// </summary>
[Serializable]
public class DDBChest{
 public string PlayerId;
 public string HaveId;
 public string ChestType;
 public string ChestGrade;
 public string ChestStatus;
 public int SlotIndex;
 public string CreationDateTime;
 public string ExpireDateTime;
 public string OpenDateTime;
 public DDBZentabexChest Payload;

}

[Serializable]
public class DDBZentabexChest{
 public string ChestId;
 public string ChestType;
 public DDBChestContent Content;
 public string Icon;
 public bool IsActivated;
 public int Quantity;
 public string StartDateTime;
 public string EndDateTime;
 public DDBMultiLanguageString Title;
 public DDBMultiLanguageString Description;
}

/// <summary>
/// One string per language: English, Korean, Japanese and Chinese.
/// </summary>
[Serializable]
public class DDBMultiLanguageString{
 public string English;
 public string Korean;
 public string Japanese;
 public string Chinese;
}

[Serializable]
public class DDBChestContent{

 public DDBCurrency Currency;
 public List<DDBItemSet> Item;
}

/// <summary>
/// Its fields are lower-case coin and gem, unlike the PascalCase names used elsewhere in these
/// types.
/// </summary>
[Serializable]
public class DDBCurrency{
 public int coin;
 public int gem;
}

[Serializable]
public class DDBItemSet{
 public string ItemId;
 public string ItemType;
 public int Quantity;

}


[Serializable]
public class PutPlayerRequest{
 public DDBPlayer Player;
 public string AWSToken;

  /// <summary>
  /// Stores the DDBPlayer by reference, so changes made to it before serialization are what get
  /// sent.
  /// </summary>
  public PutPlayerRequest(DDBPlayer Player, string AWSToken){
    this.Player = Player;
    this.AWSToken = AWSToken;
  }
}

/// <summary>
/// Same parts as PlayerResponse, with ItemList declared before UnitList.
/// </summary>
[Serializable]
public class PutPlayerResponse{
 public DDBPlayer Player;
 public List<DDBItem> ItemList;
 public List<DDBUnit> UnitList;
}

[Serializable]
public class APIRequest{
 public string IdentityId;
 public string AWSToken;
  /// <summary>
  /// Reads the identity id and token from SyncManager.Instance at construction time, so SyncManager
  /// and its credentials must exist by then, and later token changes are not reflected in an
  /// already-built request.
  /// </summary>
  public APIRequest(){
    IdentityId = SyncManager.Instance.credentials.GetIdentityId();
    AWSToken = SyncManager.Instance.awsToken;
  }
}


// arena

[Serializable]
public class ArenaLeaderboardRequest{
  public string ArenaGrade;
  /// <summary>
  /// Stores the enum value as its ToString text rather than as the enum.
  /// </summary>
  public ArenaLeaderboardRequest(ArenaGrade arenaGrade){
    ArenaGrade = arenaGrade.ToString();
  }
}

/// <summary>
/// Count and ScannedCount come back as separate ints alongside the Items list.
/// </summary>
[Serializable]
public class ArenaLeaderboardResponse{
  public List<DDBPlayer> Items;
  public int Count;
  public int ScannedCount;
  public string ArenaGrade;
}


[Serializable]
public class ArenaPlayerRequest{
  public string PlayerId;
  /// <summary>
  /// Holds only a PlayerId and has no AWSToken field.
  /// </summary>
  public ArenaPlayerRequest(string playerId){
    PlayerId = playerId;
  }
}

/// <summary>
/// The unit and item lists here are named Unit and Item, not UnitList and ItemList as in
/// PlayerResponse.
/// </summary>
[Serializable]
public class ArenaPlayerResponse{
  public DDBPlayer Player;
  public List<DDBUnit> Unit;
  public List<DDBItem> Item;
}

}
