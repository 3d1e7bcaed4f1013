/*
 * Holds rune templates keyed by uid in one shared instance, filled once from the runes folder that
 * ResourceLoader provides. Lookups by id go through _getRuneTemplate, and getRuneInstance returns
 * the result of the template's _createCopy. Every accessor checks isInit first and logs an error
 * and returns null until a load has succeeded.
 */
using System.Collections.Generic;

using Storage;
using Common.Logger;

namespace Runes
{
    /** Объект менаджера рун. Предоставляет доступ к данным рун. */
    public class RuneManager
    {
        /// <summary>
        /// ResourceLoader strips the extension and uses "runes" as the folder name and path.
        /// </summary>
        public const string runesFileName = "runes.xml";
        
        /** Синглтон менаджера рун */
        public static readonly RuneManager instance;
        
        /* Инициализировать синглтон*/
        static RuneManager() { 
            instance = new RuneManager(); 
        }
        private RuneManager(){ isInit = false; }
        
        /** Загрузить данные менаджера рун, предназначенные для клиента */
        public bool loadRunesDataForClient()
        {
            // Returns false and logs when the folder cannot be obtained; otherwise the result
            // depends on loadData.
            var folder = ResourceLoader.getRunesData();
            if (folder == null)
            {
                _log.Error("RuneManager.loadRunesDataForClient(): Can't get folder for load runes data.");
                return false;
            }
            return loadData(folder);
        }
        
        /** Флаг готовности данных менаджера к работе */
        public bool isInit { get; private set; }
        
        /** Загрузить данные менаджера рун из папки */
        public bool loadData(CStorageFolder folder)
        {
            // Once initialized, later calls return true without reading the new folder.
            if (isInit)
                return true;//уже инициализован
            
            if (folder == null)
            {
                _log.Error("RuneManager.loadData(): not set folder");
                return false;
            }
            
            // Only direct child folders are used, and a child is kept only when it yields a
            // non-null template whose isValid returns true.
            folder.Items.Items.ForEach(
                    (CStorageItem it)
                    => 
                    {
                        var subfolder = it as CStorageFolder;
                        if (subfolder != null)
                        { 
                            var runeTmpl = Rune._createRuneTemplate(subfolder);
                            if (runeTmpl != null && runeTmpl.isValid())
                            {
                                // Dictionary.Add throws ArgumentException on a duplicate uid,
                                // which aborts the load and leaves isInit false.
                                _runesList.Add(runeTmpl.uid, runeTmpl);
                            }
                        }
                    }
                );
            
            //инициализирован успешно?
            isInit = (_runesList.Count > 0);
            
            // isInit becomes true only if at least one template was stored, so a load that yields
            // none can be tried again.
            return isInit;
        }
        
        /** Запросить руну по её uid */
        public Rune getRuneInstance(uint runeId)
        {
            Rune ret = null;
            if (isInit)
            {
                // When the id is unknown, an error is logged both in _getRuneTemplate and here, so
                // two errors appear.
                var runeTemplate = _getRuneTemplate(runeId);
                if (runeTemplate == null)
                { _log.ErrorA("RuneManager.getRuneInstance(): template for runeId={0} not found",runeId); }
                else
                { ret = getRuneInstance(runeTemplate); }
            }
            else
            { _log.ErrorA("RuneManager.getRuneInstance(): Rune manager not inited"); }
            return ret;
        }
        
        /** Создать копию руны */
        public Rune getRuneInstance(Rune runeTemplate)
        {
            Rune ret = null;
            if (isInit)
            {
                if (runeTemplate == null)
                { _log.ErrorA("RuneManager.getRuneInstance(): Not set template instance"); }
                else
                { ret = runeTemplate._createCopy(); }
            }
            else
            { _log.ErrorA("RuneManager.getRuneInstance(): Rune manager not inited"); }
            
            return ret;
        }
        
        /** Запросить шаблон по идентификатору */
        internal Rune _getRuneTemplate(uint runeId)
        {
            Rune ret = null;
            if (isInit)
            {
                // A failed TryGetValue still sets ret to default; the explicit null assignment
                // makes the null result plain.
                if (!_runesList.TryGetValue(runeId, out ret))
                {
                    ret = null;
                    _log.ErrorA("RuneManager._getRuneTemplate(): rune templateId={0} not found", runeId);
                }
            }
            else
            { _log.ErrorA("RuneManager._getRuneTemplate(): Rune manager not inited");}
            return ret;
        }
        
        // --------------------------------
        //                              private
        private static readonly Logger _log = Logger.get(typeof(RuneManager));
        
        /** Каталог рун */
        private Dictionary<uint/*runeId*/, Rune> _runesList = new Dictionary<uint, Rune>();
    }
}
