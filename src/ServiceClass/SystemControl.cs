/*
 * Builds service objects from the registry. The '#'-separated ServiceManager\Services value of the
 * current model lists the names, and each name's SetupPath value gives its setup program.
 */
using System;
using System.Collections.Generic;
using CommonLib;

namespace ServiceClass
{
    public static class SystemControl
    {
        /// <summary>
        /// 설치된 서비스 목록 (ServiceManager\Services, '#'로 구분) 과 각 서비스의 SetupPath.
        /// </summary>
        public static List<BaseServiceClass> GetInstalledServices()
        {
            List<BaseServiceClass> lstService = new List<BaseServiceClass>();
            string strServices = "";

            if (!CommUtil.GetRegValue("ServiceManager\\Services", ref strServices))
                return lstService;

            // Empty entries are dropped, so "MediaGateway#Mgmt" and "#Mgmt#" both work. A name
            // listed twice yields two objects, and a missing SetupPath leaves the path empty.
            foreach (string strName in strServices.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string strSetupPath = "";
                CommUtil.GetRegValue(strName + "\\SetupPath", ref strSetupPath);
                lstService.Add(new BaseServiceClass(strName, strSetupPath));
            }

            return lstService;
        }
    }
}
