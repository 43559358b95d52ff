// log4net reads its settings from the program's app.config.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
