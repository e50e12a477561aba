using System.Collections.Generic;

namespace FennoTor.Halcon
{
    /// <summary>
    /// Sorter Sender 注册类
    /// <br>
    ///
    /// 1.保证IdList中的ID不重复
    /// </br>
    /// <br>2. IdList是静态列表，进程内生命周期</br>
    ///
    /// <br>3. 添加新ID之前需要检查是否出现重复</br>
    /// </summary>
    public static class SorterSenderRegistration
    {
        /// <summary>
        /// Shared across the whole process and never locked, so calls from several threads at once
        /// can race.
        /// </summary>
        static readonly List<int> IdList = new List<int>();

        /// <summary>
        /// 检查ID是否存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns>若存在返回True,不存在返回False</returns>
        public static bool CheckId(int id)
        {
            return IdList.Contains(id);
        }

        /// <summary>
        /// 添加ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns>若添加成功返回True,不成功返回False</returns>
        public static bool RegisterId(int id)
        {
            // Checking and then adding are separate steps, so two threads registering the same id
            // can both succeed.
            if (CheckId(id)) return false;
            IdList.Add(id);
            return true;
        }

        /// <summary>
        /// 注销ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns>若注销成功返回True,不成功返回False</returns>
        public static bool CancelId(int id)
        {
            if (!CheckId(id)) return false;
            // List.Remove deletes only the first match; registration never adds duplicates, so
            // this removes the id fully.
            IdList.Remove(id);
            return true;
        }
    }
}
