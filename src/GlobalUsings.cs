// About 150 files use the talent and item effect classes without a using of their namespaces.
global using CardEffectsScripts.TalentsScripts;
global using CardEffectsScripts.TalentsScripts.Items;
