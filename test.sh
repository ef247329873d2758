#!/usr/bin/env bash
# Starts the site (start.sh), then runs the tests against it and its database and mail.
set -eu
cd "$(dirname "$0")"
bash start.sh
dotnet test tests
