using System;
using System.Collections.Generic;

namespace BelneVel.WopCore.SmartHmi.UserService.Dialogs
{
    /// <summary>
    /// Type pour referencer les types de création
    /// </summary>
    public enum CreateType
    {
        /// <summary>
        /// Template de base
        /// </summary>
        Template = 0,
        /// <summary>
        /// Duplication complete (Nom de production `` ` Copie `)
        /// </summary>
        DuplicationImport = 1,
    }

    // Delegate Creation de template asynchrone
    internal delegate IEnumerable<string> AsyncMethodCaller();
}
