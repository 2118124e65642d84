function format(label, value) {
  return label + ": " + value;
}

function unused(x) {
  return "unused " + x;
}
