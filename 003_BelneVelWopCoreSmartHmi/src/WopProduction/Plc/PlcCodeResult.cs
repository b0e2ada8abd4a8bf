namespace BelneVel.WopCore.SmartHmi.WopProduction.Plc
{
    /// <summary>
    /// Values are fixed numeric codes and are not in source order (3 comes before 2), so match by
    /// value, not by position.
    /// </summary>
    public enum PlcCodeResult
    {
        //Pas de code (aucune action)
        None = 0,
        //Fin de changement de production sans erreur
        LoadingFinish = 1,
        //Données de chargement incohérente
        InvalidProductionCode = 3,
        //La production demandée est déjà chargée dans le Ram
        ProductionAlreadyLoaded = 2,
        //La production n'existe pas dans le système de fichier
        ProductionNoAvailable = 4,
        //Fin de changement de production avec un avertissement
        //(product chargé mais source non compilée)
        LoadingFinishWithWarning = 5,
        //Erreur de chargement d'un programme dans le ram
        KRCLoadErrors = 11,
        //Plugin de production non initilaisé
        PlugginNotInitialized = 12,
        //Plugin en cours d'edition par l'utilisateur
        EditingByUser = 13,
        //Fonctionnalité autorisée en multiproduction uniquemne
        NotMultiProductionMode = 14,
        //En mode non multiproduction, une clé est présente, l'utilisateur doit s'identifier
        MultiProductionNeedUser = 15
    }
}
