# Builds the stand-in for Windows' DLLs (stubs/), the library, its tests and its example.
# make test: builds everything and runs the tests under Mono.
# make example ARGS="FILE [THUMBPRINT ...]": runs the example on a file.
export LD_LIBRARY_PATH := $(CURDIR)/stubs/bin
XUNIT := $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
STUBS := stubs/bin/libwintrust.so stubs/bin/libkernel32.so

stubs/bin/lib%.so: stubs/%.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -Wall -o $@ $< -ldl

test: $(STUBS)
	dotnet build example
	dotnet build tests
	mono $(XUNIT) tests/bin/Debug/net48/Security.Tests.dll

example: $(STUBS)
	dotnet build -v quiet -nologo example
	mono example/bin/Debug/net48/Example.exe $(ARGS)

.PHONY: test example
