// Makes the NGUI stand-in's types visible to the game's files without a using, as NGUI's global types were.
global using NGUI;
