/*
 * Keeps the in-memory catalogue of costumes, stores each costume's unlock and equip flags in
 * PlayerPrefs, and spawns the models of equipped costumes onto a body. The constructor makes one
 * model slot per costumeType value and fills the list in a fixed order. Lookups by type and index
 * count entries of that type in list order, so the order in InitCostumes sets those indices.
 * LoadCostumes has to run before SaveCostumes will write anything. CostumeSelected and
 * EquipCurrentCostume read and edit the list held by GameState.Instance.costumes and replace the
 * spawned model in the slot for a type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Costumes
{
	/// <summary>
	/// Blocks SaveCostumes until LoadCostumes has run, so the built-in defaults cannot overwrite
	/// flags that are already stored.
	/// </summary>
	private bool costumesLoaded=false;
	public List<Costume> costumes= new List<Costume>();
	/// <summary>
	/// Holds one spawned model per costumeType, indexed by (int)type. This needs the enum values to
	/// run from 0 to count-1.
	/// </summary>
	GameObject[] currentCostume;
	
	public Costumes()
	{
		currentCostume= new GameObject[Enum.GetValues(typeof(costumeType)).Length];
		
		InitCostumes();
	}

	
	/// <summary>
	/// Each type's first entry is "Costume-None" with id 0, so positional index 0 of each type is
	/// that entry. The id field is not the list position: for example, the second Eye entry has id
	/// 6.
	/// </summary>
	public void InitCostumes(){
		
		costumes.Add( new Costume( 0, "Costume-None", "", false, false, costumeType.Eye, "None", tokenCategory.Common));
		// This constructor form sets the extra facebook and twitter flags. Here facebook is true;
		// the Ice Cream hat sets twitter instead.
		costumes.Add( new Costume( 6, "Eye-Ninja", "", false, true, costumeType.Eye, "Ninja", tokenCategory.Common,true, false));
		costumes.Add( new Costume( 1, "Eye-Glasses", "magicgolf.iap.glasses01", false, true, costumeType.Eye, "Glasses", tokenCategory.Common));
		costumes.Add( new Costume( 7, "Eye-Scubadiving", "magicgolf.iap.glasses06", false, true, costumeType.Eye, "Scuba Diving", tokenCategory.Common));
		costumes.Add( new Costume( 2, "Eye-Stereo", "magicgolf.iap.glasses02", false, true, costumeType.Eye, "Stereo Glasses", tokenCategory.Rare));
		costumes.Add( new Costume( 5, "Eye-Deal", "magicgolf.iap.glasses05", false, true, costumeType.Eye, "Deal With These", tokenCategory.Rare));
		costumes.Add( new Costume( 8, "Eye-HeartGlasses", "magicgolf.iap.glasses07", false, true, costumeType.Eye, "Heart Glasses", tokenCategory.Rare));
		costumes.Add( new Costume( 4, "Eye-Pirate", "magicgolf.iap.glasses04", false, true, costumeType.Eye, "Pirate", tokenCategory.Epic));
		costumes.Add( new Costume( 3, "Eye-Glasses02", "magicgolf.iap.glasses03", false, true, costumeType.Eye, "Red Glasses", tokenCategory.Epic));
		
		costumes.Add( new Costume( 0, "Costume-None", "", true, false, costumeType.Hat, "None", tokenCategory.Common));
		costumes.Add( new Costume( 9, "Hat-IceCream", "", false, true, costumeType.Hat, "Ice Cream", tokenCategory.Common, false, true));
		costumes.Add( new Costume( 1, "Hat-Cap", "magicgolf.iap.hat01", false, true, costumeType.Hat, "Baseball Cap", tokenCategory.Common));
		costumes.Add( new Costume( 4, "Hat-Hardhat", "magicgolf.iap.hat04", false, true, costumeType.Hat, "Hard Hat", tokenCategory.Common));
		costumes.Add( new Costume( 5, "Hat-Cowboy", "magicgolf.iap.hat05", false, true, costumeType.Hat, "Cowboy Hat", tokenCategory.Common));
		costumes.Add( new Costume( 2, "Hat-Cop", "magicgolf.iap.hat02", false, true, costumeType.Hat, "Police Hat", tokenCategory.Rare));
		costumes.Add( new Costume( 3, "Hat-Box", "magicgolf.iap.hat03", false, true, costumeType.Hat, "Cardboard Box", tokenCategory.Rare));
		costumes.Add( new Costume( 6, "Hat-Axe", "magicgolf.iap.hat06", false, true, costumeType.Hat, "Axe", tokenCategory.Epic));
		costumes.Add( new Costume( 7, "Hat-Elvis", "magicgolf.iap.hat07", false, true, costumeType.Hat, "Elvis", tokenCategory.Epic));
		costumes.Add( new Costume( 8, "Hat-Pilot", "magicgolf.iap.hat08", false, true, costumeType.Hat, "Pilot Hat", tokenCategory.Epic));
		
		costumes.Add( new Costume( 0, "Costume-None", "", true, false, costumeType.Decoration, "None", tokenCategory.Common));
		costumes.Add( new Costume( 1, "Dec-Mustache", "magicgolf.iap.dec01", false, true, costumeType.Decoration, "Mustache", tokenCategory.Common));
		costumes.Add( new Costume( 2, "Dec-Bowtie", "magicgolf.iap.dec02", false, true, costumeType.Decoration, "Bowtie", tokenCategory.Rare));
		costumes.Add( new Costume( 3, "Dec-Tie", "magicgolf.iap.dec03", false, true, costumeType.Decoration, "Tie", tokenCategory.Epic));
		
	}
	
	/// <summary>
	/// Counts every entry of the type, including its "Costume-None" entry.
	/// </summary>
	public int GetCostumesCount(costumeType _type){
		int count= 0;
		for(int i= 0; i< costumes.Count; i++){
			if(costumes[i].type == _type){
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Skips id 0 entries, so "None" is never counted. Example: Eye with Common gives 3 (Ninja,
	/// Glasses, Scuba Diving).
	/// </summary>
	public int GetCostumesCount(costumeType _type, tokenCategory _tokenCategory){
		int count= 0;
		for(int i= 0; i< costumes.Count; i++){
			if( costumes[i].id>0 ){
				if( costumes[i].type == _type && costumes[i].tokenCategory == _tokenCategory){
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// _id is the position among entries of that type, not Costume.id. For example, Eye with 1
	/// gives "Eye-Ninja". Past the end it returns an empty string.
	/// </summary>
	public string GetCostumeName(costumeType _type, int _id){
		int count= 0;
		for(int i= 0; i< costumes.Count; i++){
			if(costumes[i].type == _type){
				if(count==_id){
					return costumes[i].name;
				}
				count++;
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Uses the same positional lookup, but returns the description field, which holds the display
	/// text, such as "Ninja".
	/// </summary>
	public string GetCostumeDescription(costumeType _type, int _id){
		int count= 0;
		for(int i= 0; i< costumes.Count; i++){
			if(costumes[i].type == _type){
				if(count==_id){
					return costumes[i].description;
				}
				count++;
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Both name and type must match, because "Costume-None" appears once per type.
	/// </summary>
	public bool isValidCostume(costumeType _type, string _costumeName){
		for(int i= 0; i< costumes.Count; i++){
			if(costumes[i].name.Equals(_costumeName) && costumes[i].type==_type){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns null when nothing matches. CostumeSelected uses the result without checking it.
	/// </summary>
	public Costume GetCostume(string _costumeName, costumeType _type){
		for(int i= 0; i< costumes.Count; i++){
			if(costumes[i].name.Equals(_costumeName) && costumes[i].type==_type){
				return costumes[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Uses the same positional counting as GetCostumeName and returns null when _id is past the
	/// last entry of the type.
	/// </summary>
	public Costume GetCostumeById(costumeType _type, int _id){
		int count= 0;
		for(int i= 0; i< costumes.Count; i++){
			if(costumes[i].type==_type){
				if(count==_id){
					return costumes[i];
				}
				count++;
			}
		}
		return null;
	}
	
	/// <summary>
	/// _id counts only entries with id above 0 that match both the type and the category. Example:
	/// Hat, 1, Rare counts Cop as 0 and Box as 1, so it returns "Hat-Box".
	/// </summary>
	public Costume GetCostumeById(costumeType _type, int _id, tokenCategory _tokenCategory){
		int count= 0;
		for(int i= 1; i< costumes.Count; i++){
			if( costumes[i].id>0 ){
				if( costumes[i].type==_type && costumes[i].tokenCategory == _tokenCategory){
					if(count==_id){
						return costumes[i];
					}
					count++;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Starts from index 1 and returns the first entry whose iap_id equals _iap, or null if none
	/// does.
	/// </summary>
	public Costume GetCostumeByIap(string _iap){
		for(int i= 1; i< costumes.Count; i++){
			if(costumes[i].iap_id.Equals(_iap)){
				return costumes[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Keys are built from the name. The three "None" entries share one name, so they write the
	/// same keys, and the last one in list order (Decoration) is the value that stays stored.
	/// </summary>
	public void SaveCostumes(){
		
		if(costumesLoaded==false) return;
		
		for(int i= 0; i< costumes.Count; i++){
			PlayerPrefs.SetInt("c_u_"+costumes[i].name, costumes[i].unlocked==true ? 1 : 0);
			PlayerPrefs.SetInt("c_e_"+costumes[i].name, costumes[i].equipped==true ? 1 : 0);
		}

	}
	
	/// <summary>
	/// Only entries that are not already unlocked are read. Entries built as unlocked keep equipped
	/// false, and a stored 0 never re-locks anything. Missing keys default to 0.
	/// </summary>
	public void LoadCostumes(){
		
		for(int i= 0; i< costumes.Count; i++){
			if(costumes[i].unlocked==false){
				costumes[i].unlocked= (PlayerPrefs.GetInt("c_u_"+costumes[i].name, 0)==1)? true : false; 
				costumes[i].equipped= (PlayerPrefs.GetInt("c_e_"+costumes[i].name, 0)==1)? true : false;
			}
		}

		costumesLoaded=true;
	}

	public void DebugCostumes(){

		for(int i= 0; i< costumes.Count; i++){
			Debug.Log( costumes[i].name +" is ulocked:"+ costumes[i].unlocked +" is equipped:"+ costumes[i].equipped);
			if(costumes[i].hasModel==true){
				
			}
		}
		
	}
	
	/// <summary>
	/// Destroys every spawned model, then calls CostumeSelected with _swichEquipped false for each
	/// equipped entry. That spawns each model again and saves once per equipped entry.
	/// </summary>
	public void EquipCurrentCostume(GameObject _body){
		for(int i=0; i<Enum.GetValues(typeof(costumeType)).Length; i++){
			if(currentCostume[i]!=null){
				MonoBehaviour.DestroyImmediate(currentCostume[i]);
			}
		}
		for(int i=0; i<costumes.Count; i++){
			if(costumes[i].equipped==true){
				CostumeSelected(costumes[i].name, costumes[i].type, _body, false);	
			}
		}
	}
	
	/// <summary>
	/// For each type, gives the id of the equipped entry, or 0 when none is equipped. If several
	/// entries of a type are equipped, the last one in list order wins.
	/// </summary>
	public void GetCurrentCostume(out int[] _costumes){
		int[] myCostumes= new int[Enum.GetValues(typeof(costumeType)).Length];
		for(int t=0; t<Enum.GetValues(typeof(costumeType)).Length;t++){
			myCostumes[t]= 0;
			for(int i=0; i<costumes.Count; i++){
				if(costumes[i].equipped==true){
					if((int)costumes[i].type== t){
						myCostumes[t]= costumes[i].id;
					}
				}	
			}
		}
		_costumes= myCostumes;
	}
	
	/// <summary>
	/// One catalogue entry. unlocked and equipped are the only fields that change after
	/// construction.
	/// </summary>
	public class Costume{
		public int id;
		public string name;
		public bool unlocked;
		public costumeType type;
		public bool equipped;
		public string description;
		public bool hasModel;
		public tokenCategory tokenCategory;
		
		public string iap_id;
		
		public bool facebook;
		public bool twitter;
		
		/// <summary>
		/// The short form passes false for both facebook and twitter.
		/// </summary>
		public Costume( int _id, string _name, string _iap_id, bool _unlocked, bool _hasModel, costumeType _type, string _description, tokenCategory _tokenCategory):this( _id, _name, _iap_id, _unlocked, _hasModel, _type, _description, _tokenCategory, false, false){}
		public Costume( int _id, string _name, string _iap_id, bool _unlocked, bool _hasModel, costumeType _type, string _description, tokenCategory _tokenCategory, bool _facebook, bool _twitter){
			id= _id;
			name= _name;
			unlocked= _unlocked;
			type= _type;
			// Every entry starts unequipped. LoadCostumes and CostumeSelected change this later.
			equipped= false;
			description= _description;
			hasModel= _hasModel;
			tokenCategory= _tokenCategory;
			iap_id= _iap_id; 
			
			facebook= _facebook;
			twitter= _twitter;
			
			if(_id>0){
			}
		}
	}
	
	/// <summary>
	/// With _swichEquipped true, selecting an equipped costume unequips it. With false, the costume
	/// is always equipped.
	/// </summary>
	public void CostumeSelected(string _name, costumeType _type, GameObject _body, bool _swichEquipped){
		
		Debug.Log("costume "+ _name +" selected.");
		
		// If no entry has this name and type, the result is null and the equip step below throws.
		Costume selectedCostume= GameState.Instance.costumes.GetCostume( _name, _type);
		
		//remove current costume
		if(currentCostume[ (int)_type ]!=null){
			// The old model for this type is destroyed at once, before any replacement is created.
			MonoBehaviour.DestroyImmediate(currentCostume[(int)_type]);
			currentCostume[ (int)_type ]= null;
		}	

		//equip all other costumes off
		for(int i=0; i<GameState.Instance.costumes.costumes.Count; i++){
			// Unequips every other entry of the same type, so after this step at most this one
			// entry of the type is left equipped.
			if(GameState.Instance.costumes.costumes[i].type == _type && GameState.Instance.costumes.costumes[i].name.Equals(_name)==false){
				GameState.Instance.costumes.costumes[i].equipped= false;
			}
		}
		
		if(_swichEquipped==true){
			//flip selected costume
			selectedCostume.equipped= !selectedCostume.equipped;
		}else{
			selectedCostume.equipped=true;
		}
		
		//apply selected costume
		if(selectedCostume.equipped==true){
			if(selectedCostume.hasModel==true){
				// The prefab is loaded from charactersPath plus the costume name and placed at the
				// body's pose. SetParent keeps that world pose, and the local scale is then reset
				// to one.
				currentCostume[ (int)_type ]= UnityEngine.Object.Instantiate(Resources.Load( GameState.charactersPath + _name),  _body.transform.position, _body.transform.rotation) as GameObject;
				currentCostume[ (int)_type ].transform.SetParent( _body.transform, true);
				currentCostume[ (int)_type ].transform.localScale= Vector3.one;
				currentCostume[ (int)_type ].SetActive(true);
			}
		}
		
		// Does nothing until LoadCostumes has run.
		GameState.Instance.costumes.SaveCostumes();
	}
}
