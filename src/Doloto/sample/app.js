var counter = 0;

function start() {
  show(format("start", counter));
}

function show(text) {
  document.getElementById("out").innerHTML = text;
  return text;
}

function later() {
  counter = counter + 1;
  var helper = function (n) {
    return n + counter;
  };
  return show(format("later", helper(10)));
}

function neverCalled() {
  return "never";
}
