/*
 * Creates log rows stamped with the local time and a type, lists them, and deletes one or all of
 * them through DataBaseRepository.
 */
using System;
using System.Collections.Generic;
using Callavio.DAL;

namespace Callavio.BL.Managers
{
    public class LogsManager
    {
        public LogsManager()
        {
        }

        //#############################################################
        // GET METHODS
        //#############################################################
        public static List<Logs> GetLogs()
        {
            // A copy of the repository's list, in ascending Id order.
            return new List<Logs>(DataBaseRepository.GetLogs());
        }

        //#############################################################
        // INSERT UPDATE DELETE
        //#############################################################
        public static int InsertLog(Logs.LogsType type, string description)
        {
            Logs log = new Logs();
            log.Type = (int)type;
            log.Date = DateTime.Now;
            log.Description = description;

            return DataBaseRepository.SaveLogs(log);
        }

        public static int DeleteLog(int id)
        {
            return DataBaseRepository.DeleteLogs(id);
        }

        public static int DeleteLogs()
        {
            int count = 0;
            foreach (Logs log in GetLogs())
            {
                // Rows are deleted one by one and the returned counts are summed, so the result is
                // how many were actually removed.
                count += DataBaseRepository.DeleteLogs(log.Id);
            }
            return count;
        }
    }
}
