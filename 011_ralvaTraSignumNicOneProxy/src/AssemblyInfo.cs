// log4net reads its settings (a rolling file per proxy process) from Signum.NicOneProxy.exe.config.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
