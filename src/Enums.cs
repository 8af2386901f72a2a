using System;

// Flag bits: the editor menu filters with (type & filter) == type.
[Flags]
public enum levelType { WIP = 1, Shared = 2, Downloaded = 4, InGame = 8, WipAndDownloaded = WIP | Downloaded }

// Indexes the costume slots; replays store five of them.
public enum costumeType { Eye, Hat, Decoration, Body, Feet }

public enum tokenCategory { Common, Rare, Epic }

public enum sfxCategory { Music, UI, Obs, Vox }

public enum sfxPriority { Low, Medium, High, Top }

// Indexes GameState.prefabsPiecesPath and the editor's tab holders.
public enum pieceTab { TrackStraight, TrackSpecial, Obstacle, Decoration }

// Each value is the prefabsPiecesPath index of its pieces' folder (both track tabs share one).
public enum pieceType { Track = 0, Obstacle = 2, Decoration = 3 }

public enum gameOverReason { Died, OutOfBounds }

// Values are the sample counts.
public enum MSAA { X1 = 1, X2 = 2, X4 = 4, X8 = 8 }

public delegate void FunctionDelegate();
