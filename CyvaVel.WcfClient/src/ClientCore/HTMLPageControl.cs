/*
 * Sets up the state of a control for an HTML page: its name, page type, and collections shared
 * with the caller, plus service factories and a cache manager. Four constructors take longer and
 * longer parameter lists, each storing one more collection. Every constructor then builds the same
 * factories and reads the company id from the cache. Collections not passed in stay null.
 */
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;

namespace CyvaVel.WcfClient.ClientCore {
    public partial class HTMLPageControl {
        private string controlName;
        private int pageType;
        private List<string> registerNames;
        /// <summary>
        /// Set only by the constructors that take latt; with the shortest constructor it stays
        /// null.
        /// </summary>
        private Dictionary<int, AttachmentDTO> listatt;
        private List<CooItemJoinDTO> listJoins;
        private List<AttachmentDTO> multiList;
        private CooItemServiceFactory cisf;
        private int companyId;
        private ICooCacheManager idCM;
        private CooFileServiceFactory cfilef;
        /// <summary>
        /// The field stores the same list object the caller passed, so items either side adds are
        /// seen by both. Reassigning the caller's variable later does not change the field.
        /// </summary>
        public HTMLPageControl(string cName, int pType, ref List<String> s) {
            controlName = cName;
            pageType = pType;
            registerNames = s;
            cisf = new CooItemServiceFactory();
            idCM = new IsolatedCacheManager();
            cfilef = new CooFileServiceFactory();
            // The company id is read once, when the object is built. A cached value that changes
            // afterwards is not picked up.
            companyId = idCM.Get<int>("company");
        }
        public HTMLPageControl(string cName, int pType, ref List<String> s, ref Dictionary<int, AttachmentDTO> latt) {
            controlName = cName;
            pageType = pType;
            registerNames = s;
            listatt = latt;
            cisf = new CooItemServiceFactory();
            idCM = new IsolatedCacheManager();
            cfilef = new CooFileServiceFactory();
            companyId = idCM.Get<int>("company");
        }
        public HTMLPageControl(string cName, int pType, ref List<String> s, ref Dictionary<int, AttachmentDTO> latt, ref List<AttachmentDTO> mlist) {
            controlName = cName;
            pageType = pType;
            registerNames = s;
            listatt = latt;
            multiList = mlist;
            cisf = new CooItemServiceFactory();
            idCM = new IsolatedCacheManager();
            cfilef = new CooFileServiceFactory();
            companyId = idCM.Get<int>("company");
        }
        /// <summary>
        /// Only this constructor sets listJoins; the shorter ones leave it null.
        /// </summary>
        public HTMLPageControl(string cName, int pType, ref List<String> s, ref Dictionary<int, AttachmentDTO> latt, ref List<AttachmentDTO> mlist, ref List<CooItemJoinDTO> listjs) {
            controlName = cName;
            pageType = pType;
            registerNames = s;
            listatt = latt;
            multiList = mlist;
            listJoins = listjs;
            cisf = new CooItemServiceFactory();
            idCM = new IsolatedCacheManager();
            cfilef = new CooFileServiceFactory();
            companyId = idCM.Get<int>("company");
        }
    }
}
