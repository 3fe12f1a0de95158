// The app's script: on Windows it calls the WLWin8Native plug-in classes.
var app = { name: "WLWin8Native example" };
