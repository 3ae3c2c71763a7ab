[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetFileCompletedEventHandler(object sender, GetFileCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetLastPackageCompletedEventHandler(object sender, GetLastPackageCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetPackagesForUpdateCompletedEventHandler(object sender, GetPackagesForUpdateCompletedEventArgs e);
