/*
 * Shape of the platform's JSON reply; Upload reads only isOk and errMsg.
 */
using System;

namespace DLL_SFApi
{
    public class ResponseData
    {
        public string status { get; set; }
        public Boolean isOk { get; set; }
        public string data { get; set; }
        public string errMsg { get; set; }
    }
}
