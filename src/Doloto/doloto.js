// Doloto runtime: the stubs of a rewritten script call __doloto for the code of their function.
// The first need of a cluster file fetches it and runs it in the global scope; it fills __dolotoCode.
var __dolotoCode = {};
var __dolotoLoaded = {};

function __doloto(cluster, id) {
  if (!__dolotoLoaded[cluster]) {
    var request = new XMLHttpRequest();
    request.open("GET", cluster, false);
    request.send(null);
    (0, eval)(request.responseText);
    __dolotoLoaded[cluster] = true;
  }
  return __dolotoCode[id];
}
