// Stand-in for the iOS store plug-in's product, which the game's store delegates name.
public class StoreKitProduct { }
