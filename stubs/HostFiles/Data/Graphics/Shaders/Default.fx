Placeholder for the host's graphics shader: a blank stand-in file, not the real one.
