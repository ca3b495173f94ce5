/*
 * Names a storage operation: none, read, write or erase. LOAD, SAVE and the STORAGE_WORK_ names
 * are aliases that share the values of READ and WRITE, so they compare equal.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public enum STORAGE_WORK
    {
        NONE,
        READ,
        WRITE,
        ERASE,
        /// <summary>
        /// Because aliases share values, one switch cannot have separate cases for LOAD and READ.
        /// </summary>
        LOAD = READ,
        SAVE = WRITE,
        STORAGE_WORK_LOAD = READ,
        STORAGE_WORK_SAVE = WRITE,
    };
}
